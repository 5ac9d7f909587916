/*
 * Builds file paths inside a per-user folder under the local application data directory. That
 * folder holds the SQLite database file and the identifier file used during registration. The
 * database and identifier getters create the folder first, so callers can open or create files
 * there straight away. Each getter logs any exception and returns the path it had reached. For the
 * database and identifier getters, that means returning the initial empty value when combining or
 * creating fails.
 */
using Domain;
using System;
using System.IO;

namespace Application.Database
{
    public static class DatabaseHelper
    {
        //Main Sqlite database
        public static string GetDatabasePath()
        {
            // Stays empty if any step below throws, so callers get that value instead of an
            // exception.
            string path = "";
            string fileName = "IntegrationToolDB.sqlite";
            try
            {
                string LocalAppData = GetLocalAppDataFolder();
                // CreateDirectory would also succeed on an existing folder; the check only skips
                // the call.
                if (!Directory.Exists(LocalAppData))
                {
                    Directory.CreateDirectory(LocalAppData);
                }

                path = System.IO.Path.Combine(LocalAppData, fileName);
            }
            catch (FileNotFoundException fnfe)
            {
                Constants.log.Error("GetDatabasePath() -> File not found exception -> " + fnfe.Message);
            }
            catch (DirectoryNotFoundException dnfe)
            {
                Constants.log.Error("GetDatabasePath() -> Directory not found exception -> " + dnfe.Message);
            }
            catch (IOException ioe)
            {
                Constants.log.Error("GetDatabasePath() -> SystemIO exception thrown -> " + ioe.Message);
            }
            catch (Exception ex)
            {
                Constants.log.Error("GetDatabasePath() -> Exception thrown -> " + ex.Message);
            }
            return path;
        }

        //Identifier file path containing Device ID
        public static string GetIdentifierPath()
        {
            string path = "";
            try
            {
                // CreateDirectory does nothing for an existing folder, so no existence check is
                // needed. If GetLocalAppDataFolder had failed and returned its empty path, this
                // throws and the generic handler logs it.
                Directory.CreateDirectory(GetLocalAppDataFolder());
                path = System.IO.Path.Combine(GetLocalAppDataFolder(), "IntegrationToolKey.txt");
            }
            catch (FileNotFoundException fnfe)
            {
                Constants.log.Error("GetDatabasePath() -> File not found exception -> " + fnfe.Message);
            }
            catch (DirectoryNotFoundException dnfe)
            {
                Constants.log.Error("GetDatabasePath() -> Directory not found exception -> " + dnfe.Message);
            }
            catch (IOException ioe)
            {
                Constants.log.Error("GetDatabasePath() -> SystemIO exception thrown -> " + ioe.Message);
            }
            catch (Exception ex)
            {
                Constants.log.Error("GetDatabasePath() -> Exception thrown -> " + ex.Message);
            }
            return path;
        }

        //App Data folder path
        public static string GetLocalAppDataFolder()
        {
            string path = "";
            try
            {
                // GetFolderPath resolves the current user's local application data directory, and
                // the fixed subfolder name is appended to it.
                path = System.IO.Path.Combine(
                            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                            "GarvirelIntegrationTool"
                        );
            }
            catch (IOException ioe)
            {
                Constants.log.Error("GetLocalAppDataFolder() -> SystemIO exception thrown -> " + ioe.Message);
            }
            catch (Exception ex)
            {
                Constants.log.Error("GetLocalAppDataFolder() -> Exception thrown -> " + ex.Message);
            }
            return path;
        }
    }
}
