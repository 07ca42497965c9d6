using System;
using System.Collections.Generic;
using System.IO;
using EvdaFen.IO;
using SQLite;

namespace EvdaFen.Data
{
    /// <summary>
    /// Opens the database named Name in the secure document folder and attaches the databases of
    /// AttachmentNames, each under its file name without extension (app.db as "app"), from the
    /// folder that From names. Connected and Disconnected tell the owner about the connection.
    /// </summary>
    public abstract class SQLiteDatabaseManager : ISQLiteDatabaseManager
    {
        public event Action<ISQLiteConnection> Connected;
        public event Action Disconnected;

        public LoadDatabaseFrom From { get; set; }
        public string Name { get; set; }
        public IList<string> AttachmentNames { get; set; }
        public ISQLiteConnection Connection { get; private set; }

        public bool IsConnected
        {
            get { return Connection != null; }
        }

        string DatabasePath
        {
            get { return StoragePath.Instance.GetSecureDocumentPath(Name); }
        }

        protected abstract ISQLiteConnection CreateConnection(string path);

        string GetAttachmentPath(string attachmentName)
        {
            return From == LoadDatabaseFrom.StreamingAssetsBase
                ? StoragePath.Instance.GetApplicationStreamingAssetsPath(attachmentName)
                : StoragePath.Instance.GetStreamingAssetsPath(attachmentName);
        }

        public void Connect()
        {
            if (IsConnected)
                return;

            var connection = CreateConnection(DatabasePath);
            if (AttachmentNames != null) {
                foreach (var attachmentName in AttachmentNames) {
                    connection.Execute("ATTACH DATABASE ? AS ?", GetAttachmentPath(attachmentName), Path.GetFileNameWithoutExtension(attachmentName));
                }
            }
            Connection = connection;

            var connected = Connected;
            if (connected != null)
                connected(connection);
        }

        public void Disconnect()
        {
            if (!IsConnected)
                return;

            Connection.Close();
            Connection = null;

            var disconnected = Disconnected;
            if (disconnected != null)
                disconnected();
        }

        /// <summary>
        /// Deletes the database file; the attachments stay.
        /// </summary>
        public void Remove()
        {
            Disconnect();
            File.Delete(DatabasePath);
        }

        /// <summary>
        /// Starts again from an empty database.
        /// </summary>
        public void ResetAndConnect()
        {
            Remove();
            Connect();
        }

        public virtual void Upgrade(IList<int> previousVersion)
        {
        }
    }
}
