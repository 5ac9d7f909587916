/*
 * Encrypts and decrypts strings with AES in CBC mode and PKCS7 padding, producing and accepting
 * Base64 text. Both directions derive the same 32-byte key and 16-byte IV from
 * Constants.EncryptionKey, which is what lets Decrypt reverse Encrypt. Failures come back as
 * return values, not exceptions: Encrypt gives an empty string and Decrypt logs and gives null.
 * GetEncryptionKey is separate and turns an id into a 32-character lowercase hex MD5 digest.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Domain;

namespace Application
{
    public static class AESCrypt
    {
        public static string Encrypt(string data)
        {
            // Stays empty if any step throws, for example when data is null and UTF-8 encoding
            // fails. The catch below discards the exception without logging, so callers see ""
            // rather than an error.
            string encryptedData = "";
            try
            {
                using AesManaged Crypto = new AesManaged()
                {
                    Mode = CipherMode.CBC,
                    Padding = PaddingMode.PKCS7,
                    Key = GetGenerateKey(Constants.EncryptionKey),
                    IV = GetGenerateIV(Constants.EncryptionKey),
                };
                using ICryptoTransform Encryptor = Crypto.CreateEncryptor();
                byte[] byteData = Encoding.UTF8.GetBytes(data);
                encryptedData = Convert.ToBase64String(Encryptor.TransformFinalBlock(byteData, 0, byteData.Length));
            }
            catch (Exception)
            {
            }
            return encryptedData;
        }

        public static string Decrypt(string textToDecrypt)
        {
            string decryptedData = "";
            try
            {
                using AesManaged Crypto = new AesManaged();
                Crypto.Mode = CipherMode.CBC;
                Crypto.Padding = PaddingMode.PKCS7;
                Crypto.Key = GetGenerateKey(Constants.EncryptionKey);
                Crypto.IV = GetGenerateIV(Constants.EncryptionKey);
                using ICryptoTransform Decryptor = Crypto.CreateDecryptor();
                // Input that is not valid Base64 throws FormatException here. A different key or
                // altered ciphertext normally fails the PKCS7 padding check in
                // TransformFinalBlock. Both cases end in the catch, which logs and returns null.
                byte[] decryptBytes = Convert.FromBase64String(textToDecrypt);
                byte[] byteData = Decryptor.TransformFinalBlock(decryptBytes, 0, decryptBytes.Length);
                decryptedData = Encoding.UTF8.GetString(byteData);
            }
            catch (Exception ex)
            {
                Constants.log.Error("Decrypt() -> The text could not be decrypted->" + ex.Message);
                decryptedData = null;
            }
            return decryptedData;
        }
        /// <summary>
        /// Return the AES generated key.
        /// </summary>
        private static byte[] GetGenerateKey(string password)
        {
            // Copies the UTF-8 bytes of the password into a zeroed 32-byte buffer, which is the
            // AES-256 key length, and cuts off longer input. A 10-byte password fills bytes 0–9
            // and leaves 10–31 zero, while a 40-byte one keeps only its first 32 bytes.
            byte[] passwordBytes = Encoding.UTF8.GetBytes(password);
            byte[] byteEncryptionKey = new byte[32];
            int iLength = passwordBytes.Length;
            if (iLength > byteEncryptionKey.Length)
            {
                iLength = byteEncryptionKey.Length;
            }
            Array.Copy(passwordBytes, byteEncryptionKey, iLength);
            return byteEncryptionKey;
        }

        private static byte[] GetGenerateIV(string password)
        {
            // Uses the same scheme as the key but with 16 bytes, the AES block size, so the IV
            // always equals the first 16 bytes of the key.
            byte[] passwordBytes = Encoding.UTF8.GetBytes(password);
            byte[] byteEncryptionIV = new byte[16];
            int iLength = passwordBytes.Length;
            if (iLength > byteEncryptionIV.Length)
            {
                iLength = byteEncryptionIV.Length;
            }
            Array.Copy(passwordBytes, byteEncryptionIV, iLength);
            return byteEncryptionIV;
        }

        public static string GetEncryptionKey(string id)
        {
            string key = "SOLDARIX";

            // The id is joined to a fixed prefix before hashing, so the same id always yields the
            // same 16-byte digest.
            string query = key + id;
            byte[] data = System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes(query));
            StringBuilder sBuilder = new StringBuilder();

            // Each byte becomes two lowercase hex digits ("x2" turns 10 into "0a"), so the 16-byte
            // digest becomes a 32-character string.
            for (int i = 0; i < data.Length; i++)
            {
                sBuilder.Append(data[i].ToString("x2"));
            }
            return sBuilder.ToString();
        }
    }

}
