/*
 * Implements the preference backend as a SQLite file with one table of key and text value. Ints
 * and floats are stored as text and parsed back on read. OpenOrCreate opens the file under the
 * secure document path, makes sure the table exists and then runs SetupDB. SetupDB switches
 * journaling and temporary storage to memory and runs an integrity check. If the check does not
 * report ok, the readable rows are copied into a new file that takes the original name, and the
 * damaged file is kept under another name. Each read and write checks the connection first, so
 * after Close they return defaults or do nothing.
 */
using System;
using System.Text;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using SQLite;
using EvdaFen.Diagnostics;
using EvdaFen.Data;

namespace EvdaFen.IO
{
    /// <summary>
    /// Prefs database backed by a SQLite database with a simple Key-Value bucket table
    /// </summary>
    public class PreferencesDB : PreferencesDef, IPreferences
    {
        /// <summary>
        /// The repair step also uses this name to find the file it replaces.
        /// </summary>
        const string prefDBFileName = "playerPrefs.db";

        /// <summary>
        /// Key is the primary key, so the table holds at most one row per key.
        /// </summary>
        [Table("prefs_key_value")]
        class PrefsKeyValue : IDataAccessObject
        {
            /// <summary>
            /// A new row starts with an empty value rather than null.
            /// </summary>
            public PrefsKeyValue()
            {
                StringValue = string.Empty;
            }

            [PrimaryKey]
            [Column("key")]
            public string Key { get; set; }

            [Column("string_value")]
            public string StringValue { get; set; }
        }

        public PreferencesDB()
        {
        }

        /// <summary>
        /// Replaced during repair or on a setup error, and set to null by Close.
        /// </summary>
        ISQLiteConnection _Connection;

        /// <summary>
        /// Must run after the connection is open and the table exists. Any exception during the
        /// check or repair is logged, and the connection is reopened on the original file name with
        /// the table ensured, leaving later calls an open connection.
        /// </summary>
        void SetupDB()
        {
            var conn = _Connection as SQLiteConnection;
            SQLiteOpenFlags flags;

            List<object[]> list = null;
            // The first query's result is not used. The next two keep the rollback journal and
            // temporary tables in memory instead of in files.
            list = conn.Query("PRAGMA journal_mode;");
            list = conn.Query("PRAGMA journal_mode = MEMORY;");
            list = conn.Query("PRAGMA temp_store = MEMORY;");

            EvdaFenCrashReporter.StaticLogBreadCrumbs("Prefs DB setup done");
            // SQLite returns a single row reading "ok" when the file is sound, and otherwise rows
            // describing the damage.
            list = conn.Query("PRAGMA integrity_check;");

            bool checkOk = false;

            try {
                StringBuilder sb = new StringBuilder();
                for(var i = 0; i < list.Count; ++i) {
                    for(int j = 0; j < list[i].Length; ++j) {
                        sb.Append("Prefs IC:" + list[i][j]);
                        sb.Append("\n");

                        // Any cell equal to "ok" counts as a pass.
                        if(list[i][j].ToString() == "ok") {
                            checkOk = true;
                        }
                    }
                }
                List<PrefsKeyValue> prefsKeys = new List<PrefsKeyValue>();
                EvdaFenCrashReporter.StaticLogBreadCrumbs("Prefs:IntegrityCheck:\n" + sb.ToString());

                System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
                System.Diagnostics.Stopwatch sw2 = new System.Diagnostics.Stopwatch();

                if(!checkOk) {
                    EvdaFenCrashReporter.StaticLogBreadCrumbs("Prefs:IntegrityCheck:Failed");
                    sw.Start();

                    // Rescue the rows from the malformed image
                    var rows = _Connection.Table<PrefsKeyValue>();
                    // Reads every row that can still be read from the damaged file into memory
                    // before that file is closed.
                    if(rows != null) {
                        IEnumerator<PrefsKeyValue> enumerator = rows.GetEnumerator() as IEnumerator<PrefsKeyValue>;
                        int i = 0;

                        if(enumerator != null) {
                            while(enumerator.MoveNext()) {
                                i++;
                                PrefsKeyValue p = enumerator.Current;
                                prefsKeys.Add(p);
                            }
                        }
                    }

                    sw.Stop();
                }

                string secureDocPath = string.Empty;
                string secureDocPath2 = string.Empty;

                if(!checkOk) {
                    sw2.Start();

                    flags = SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex;
                    string fixPath = StoragePath.Instance.GetSecureDocumentPath("playerPrefs-fix.db");

                    // Opens a separate file. The copy runs in one transaction, and OR REPLACE
                    // keeps a single row per key if the file already holds rows.
                    var fixConn = new SQLiteConnection(fixPath, flags, false);
                    fixConn.CreateTable<PrefsKeyValue>();
                    fixConn.BeginTransaction();

                    var prefTable = fixConn.Table<PrefsKeyValue>();
                    for(int q = 0; q < prefsKeys.Count; q++) {
                        PrefsKeyValue p_kv = null;
                        p_kv = prefsKeys[q];
                        fixConn.Insert(p_kv, "OR REPLACE");
                    }

                    fixConn.Commit();
                    fixConn.Close();

                    sw2.Stop();

                    // Logs how long the read phase and the copy phase took, in milliseconds.
                    UnityEngine.Debug.Log("Fix time:" + sw.ElapsedMilliseconds + ":" + sw2.ElapsedMilliseconds);

                    // close our current connection
                    _Connection.Close();

                    //move the file
                    secureDocPath = string.Empty;
                    secureDocPath2 = string.Empty;

                    try {
                        secureDocPath = StoragePath.Instance.GetSecureDocumentPath(prefDBFileName);
                        secureDocPath2 = StoragePath.Instance.GetSecureDocumentPath("playerPrefs_crash.db");
                        // Keeps the damaged file as playerPrefs_crash.db. File.Move fails if that
                        // name already exists, and the error is ignored here.
                        File.Move(/* oldpath: */ secureDocPath, /* newpath: */ secureDocPath2);
                    } catch(Exception) {
                    }


                    var newFixPath = StoragePath.Instance.GetSecureDocumentPath("playerPrefs-fix.db");

                    // overwrite the original
                    File.Delete(secureDocPath);
                    // The repaired copy takes the original name, so later opens through
                    // OpenOrCreate find it.
                    File.Move(newFixPath, secureDocPath);

                    flags = SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex;
                    // No CreateTable is needed, since the repaired file was created with the
                    // table.
                    _Connection = new SQLiteConnection(secureDocPath, flags, false);
                }//   if(!checkOk)
            } catch(Exception exception) {
                // Logs only the message; the exception is not rethrown.
                EvdaFenDebugTrace.TaggedError(GetType().Name, "When setup {0}", exception.Message, exception);
                // Reopen on the original name so later reads and writes have an open connection.
                _Connection.Close();
                flags = SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex;
                _Connection = new SQLiteConnection(StoragePath.Instance.GetSecureDocumentPath(prefDBFileName), flags, false);
                _Connection.CreateTable<PrefsKeyValue>();
            }
        }

        /// <summary>
        /// Opens the default preferences file under the secure document path.
        /// </summary>
        public void OpenOrCreate()
        {
            string path = StoragePath.Instance.GetSecureDocumentPath(prefDBFileName);
            OpenOrCreate(path);
        }

        public void OpenOrCreate(string path)
        {
            SQLiteOpenFlags flags;

            flags = SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex;
            // FullMutex opens the connection in SQLite's serialized mode, so one connection can be
            // used from several threads.
            _Connection = new SQLiteConnection(path, flags, false);
            EvdaFenCrashReporter.StaticLogBreadCrumbs("Prefs DB Connected");

            // Creates the table only when it is missing, so existing rows are kept.
            _Connection.CreateTable<PrefsKeyValue>();

            SetupDB();
        }

        /// <summary>
        /// Errors on close are logged rather than thrown. The connection is dropped either way, so
        /// later calls become no-ops.
        /// </summary>
        public void Close()
        {
            try {
                _Connection.Close();
            } catch(Exception exception) {
                EvdaFenDebugTrace.TaggedError(GetType().Name, "When close {0}", exception.Message, exception);
            }

            _Connection = null;
        }

        /// <summary>
        /// BeginTransaction and EndTransaction are meant to be paired; EndTransaction commits. Both
        /// do nothing once the connection is closed.
        /// </summary>
        public void BeginTransaction()
        {
            if(_Connection != null) {
                _Connection.BeginTransaction();
            }
        }

        public void EndTransaction()
        {
            if(_Connection != null) {
                _Connection.Commit();
            }
        }

        /// <summary>
        /// Stored as decimal text, e.g. 42 becomes "42".
        /// </summary>
        public override void SetInt(string key, int value)
        {
            SetString(key, value.ToString());
        }

        /// <summary>
        /// Uses the current culture's number format, which GetFloat parses with as well.
        /// </summary>
        public void SetFloat(string key, float value)
        {
            SetString(key, value.ToString());
        }

        /// <summary>
        /// INSERT OR REPLACE on the primary key works as an upsert: an existing key has its value
        /// overwritten.
        /// </summary>
        public override void SetString(string key, string value)
        {
            if(_Connection == null)
                return;

            var pairs = _Connection.Table<PrefsKeyValue>();

            if(pairs != null) {
                var newPair = new PrefsKeyValue();
                newPair.StringValue = value;
                newPair.Key = key;
                _Connection.Insert(newPair, "OR REPLACE");
            }
        }

        /// <summary>
        /// A key that is not present is a no-op.
        /// </summary>
        public void DeleteKey(string key)
        {
            if(_Connection == null)
                return;

            var pairs = _Connection.Table<PrefsKeyValue>();

            if(pairs != null) {
                var q = from p in pairs where p.Key == key select p;
                var pair = q.FirstOrDefault();

                if(pair != null) {
                    _Connection.Delete(pair);
                }
            }
        }

        /// <summary>
        /// Drops and recreates the table, removing every key in one step.
        /// </summary>
        public void DeleteAll()
        {
            if(_Connection == null)
                return;

            var pairs = _Connection.Table<PrefsKeyValue>();

            if(pairs != null) {

                _Connection.DropTable<PrefsKeyValue>();
                _Connection.CreateTable<PrefsKeyValue>();
            }
        }

        /// <summary>
        /// True whenever a row exists, even if its stored value is empty.
        /// </summary>
        public override bool HasKey(string key)
        {
            if(_Connection != null) {
                var rows = _Connection.Table<PrefsKeyValue>();
                if(rows != null) {
                    var q = from p in rows where p.Key == key select p;
                    var pair = q.FirstOrDefault();

                    if(pair != null) {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// A missing key makes GetString return the default's text, which parses back to the
        /// default. If the stored text is not an integer, TryParse fails and sets the result to 0,
        /// not to the default.
        /// </summary>
        public override int GetInt(string key, int defaultValue = 0)
        {
            int result = defaultValue;
            int.TryParse(GetString(key, defaultValue.ToString()), out result);
            return result;
        }

        /// <summary>
        /// Follows the same rules as GetInt: a missing key gives the default and unparsable text
        /// gives 0.
        /// </summary>
        public float GetFloat(string key, float defaultValue = 0.0f)
        {
            float result = defaultValue;
            float.TryParse(GetString(key, defaultValue.ToString()), out result);
            return result;
        }

        /// <summary>
        /// Because the key is the primary key, at most one row can match.
        /// </summary>
        public override string GetString(string key, string defaultValue = "")
        {
            if(_Connection != null) {
                var rows = _Connection.Table<PrefsKeyValue>();
                if(rows != null) {
                    var q = from p in rows where p.Key == key select p;
                    var pair = q.FirstOrDefault();

                    if(pair != null) {
                        return pair.StringValue;
                    }
                }
            }

            return defaultValue;
        }
    }
}
