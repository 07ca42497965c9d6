/*
 * Sets up the app's SQLite database on top of SQLiteDatabaseManager. ConnectDB registers connect
 * and disconnect handlers, makes sure the file exists, then connects. On connect, the connection
 * is handed to the shared data-access extension methods, the quest, player-state and event tables
 * are created in one transaction, and the caller's callback runs. On disconnect, that shared
 * connection is cleared.
 */
using UnityEngine;
using System.IO;
using EvdaFen.IO;
using EvdaFen.Data;
using SQLite;
using SelbeTia.Models.DB;
using System;
using IDataAccessObjectExtensionMethods = SelbeTia.Models.DB.IDataAccessObjectExtensionMethods;

namespace EvdaFen.SelbeTia{
public class SelbeTiaDBConnection : SQLiteDatabaseManager
{
#region protected methods

	bool dbExist = true;
	/// <summary>
	/// Checks the DB exist.
	/// </summary>
	/// <returns><c>true</c> if the DB exists or was succesfully created; otherwise, <c>false</c></returns>
	public  bool CheckDBExist()
	{
		// If the file is missing, opening and disposing a connection at its path creates it.
		string path = StoragePath.Instance.GetSecureDocumentPath(Name);

		if (!File.Exists(path)) {
			using(CreateConnection(path)) { }
		}

		return dbExist;
	}

	public void CreateDB()
	{
		// This runs on every connect, so it depends on CreateTable accepting tables that already
		// exist.
		Connection.BeginTransaction ();

		Connection.CreateTable<NewAppsPriority> ();
		Connection.CreateTable<InitialQuest> ();
		Connection.CreateTable<NewQuestStateRecord> ();
		Connection.CreateTable<PlayerStateRecord> ();

		Connection.CreateTable<EventInfo> ();
		Connection.CreateTable<EventSchedule> ();
		Connection.CreateTable<EventRank> ();

		Connection.Commit ();
	}

	protected override ISQLiteConnection CreateConnection(string path)
	{
		return new SQLiteConnection(path, false);
	}

	public void ConnectDB(System.Action<ISQLiteConnection> callback)
	{
		// The handlers are added with +=, so calling ConnectDB twice registers two sets and runs
		// both callbacks on each connect.
		Connected += delegate(ISQLiteConnection connection) {
			IDataAccessObjectExtensionMethods.Connection = connection;
			this.CreateDB();

			callback(connection);
		};
		Disconnected += delegate() {
			IDataAccessObjectExtensionMethods.Connection = null;
		};
		CheckDBExist();
		Connect();
	}

	private static Action ble;
	#endregion

}
}
