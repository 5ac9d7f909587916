// Stand-in for the Zumero sync client. No sync server can be had: it checks the server address and
// credentials as a real client must before it can reach one, reports the sync's phases, and creates the
// tables of the shipped schema.sql in the database file, as the first download from the server would.
using SQLite;
using System;
using System.IO;

namespace Zumero
{
    public static class ZumeroClient
    {
        public delegate void callback_progress_handler(int cancellationToken, int phase, ulong bytesSoFar, ulong bytesTotal);

        public static void Sync(string dbfile, string cipherKey, string serverUrl, string remoteDbfile, string authScheme, string user, string password, callback_progress_handler callback)
        {
            Uri server;
            if (!Uri.TryCreate(serverUrl, UriKind.Absolute, out server) || (server.Scheme != Uri.UriSchemeHttp && server.Scheme != Uri.UriSchemeHttps))
            {
                throw new ArgumentException("The sync server address is not an http(s) URL: " + serverUrl);
            }
            if (string.IsNullOrEmpty(user) || string.IsNullOrEmpty(password))
            {
                throw new ArgumentException("The sync credentials are empty");
            }

            callback?.Invoke(0, 1, 0, 0);
            callback?.Invoke(0, 2, 0, 0);
            callback?.Invoke(0, 3, 0, 0);
            string schema = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema.sql"));
            callback?.Invoke(0, 4, (ulong)schema.Length, (ulong)schema.Length);
            callback?.Invoke(0, 5, 0, 0);
            using (SQLiteConnection connection = new SQLiteConnection(new SQLiteConnectionString(dbfile, true, key: cipherKey)))
            {
                foreach (string statement in schema.Split(';'))
                {
                    if (statement.Trim().Length > 0)
                    {
                        connection.Execute(statement);
                    }
                }
            }
        }
    }
}
