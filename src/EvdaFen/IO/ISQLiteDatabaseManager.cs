/*
 * Defines the lifecycle of one SQLite database handle: its load source, name and attachment names,
 * connection state, and calls to connect, reset, disconnect, remove and upgrade from a previous
 * version list.
 */
using System.Collections.Generic;
using SQLite;

namespace EvdaFen.IO
{
    public enum LoadDatabaseFrom
    {
        StreamingAssets,
        StreamingAssetsBase,
    }

    public interface ISQLiteDatabaseManager
    {
        LoadDatabaseFrom From { get; }
        string Name { get; }
        IList<string> AttachmentNames { get; }
        bool IsConnected { get; }
        ISQLiteConnection Connection { get; }

        void Connect();
        void ResetAndConnect();
        void Disconnect();
        void Remove();
        void Upgrade(IList<int> previousVersion);
    }
}
