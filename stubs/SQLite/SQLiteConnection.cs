// Stand-in for the sqlite-net fork's SQLiteConnection: maps the model classes itself and hands the database work to sqlite-net-pcl.
extern alias sqlitenet;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Raw = sqlitenet::SQLite.SQLite3;

namespace SQLite
{
    public class SQLiteConnection : ISQLiteConnection
    {
        // The text form sqlite-net-pcl writes when DateTimes are not stored as ticks.
        const string DateTimeFormat = "yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fff";
        static readonly IntPtr NegativePointer = new IntPtr(-1);
        readonly sqlitenet::SQLite.SQLiteConnection _db;
        readonly Dictionary<Type, TableMapping> _mappings = new Dictionary<Type, TableMapping>();

        public SQLiteConnection(string databasePath, bool storeDateTimeAsTicks = false)
            : this(databasePath, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create, storeDateTimeAsTicks) { }

        public SQLiteConnection(string databasePath, SQLiteOpenFlags openFlags, bool storeDateTimeAsTicks = false)
        {
            StoreDateTimeAsTicks = storeDateTimeAsTicks;
            _db = Wrap(() => new sqlitenet::SQLite.SQLiteConnection(databasePath, (sqlitenet::SQLite.SQLiteOpenFlags)(int)openFlags, storeDateTimeAsTicks));
        }

        readonly bool StoreDateTimeAsTicks;
        public bool IsInTransaction { get { return _db.IsInTransaction; } }

        public IEnumerable<TableMapping> TableMappings { get { lock (_mappings) return _mappings.Values.ToList(); } }

        public TableMapping GetMapping<T>() { return (TableMapping)GetMapping(typeof(T)); }

        public ITableMapping GetMapping(Type type)
        {
            lock (_mappings)
            {
                TableMapping map;
                if (!_mappings.TryGetValue(type, out map)) _mappings[type] = map = new TableMapping(type);
                return map;
            }
        }

        public void BeginTransaction() { Wrap(() => { _db.BeginTransaction(); return 0; }); }
        public void Commit() { Wrap(() => { _db.Commit(); return 0; }); }
        public void Rollback() { Wrap(() => { _db.Rollback(); return 0; }); }
        public void RunInTransaction(Action action) { Wrap(() => { _db.RunInTransaction(action); return 0; }); }
        public void Close() { _db.Close(); }
        public void Dispose() { _db.Dispose(); }

        public ISQLiteCommand CreateCommand(string cmdText, params object[] ps) { return new SQLiteCommand(this, cmdText, ps); }

        public int Execute(string query, params object[] args) { return Wrap(() => _db.Execute(query, args)); }

        public T ExecuteScalar<T>(string query, params object[] args) { return Wrap(() => _db.ExecuteScalar<T>(query, args)); }

        // ---- tables ----

        /// <summary>Creates the table when missing, else adds the columns it lacks; then the indexes.</summary>
        public int CreateTable<T>()
        {
            var map = GetMapping<T>();
            var existing = Query("pragma table_info(\"" + map.TableName + "\")").Select(r => (string)r[1]).ToList();
            int result = 0;
            if (existing.Count == 0)
                result = Execute("create table if not exists \"" + map.TableName + "\"(\n"
                    + string.Join(",\n", map.Columns.Select(c => c.SqlDecl(StoreDateTimeAsTicks))) + ")");
            else
                foreach (var c in map.Columns.Where(c => !existing.Contains(c.Name, StringComparer.OrdinalIgnoreCase)))
                    Execute("alter table \"" + map.TableName + "\" add column " + c.SqlDecl(StoreDateTimeAsTicks));
            // Each indexed column gets its own plain index named table_column; sqlite-net also
            // reads the index attribute's name, order and uniqueness, so several columns can share
            // one index or an index can be unique.
            foreach (var c in map.Columns.Where(c => c.IsIndexed))
                Execute(string.Format("create index if not exists \"{0}_{1}\" on \"{0}\"(\"{1}\")", map.TableName, c.Name));
            return result;
        }

        public int DropTable<T>() { return Execute("drop table if exists \"" + GetMapping<T>().TableName + "\""); }

        // ---- queries ----

        public ITableQuery<T> Table<T>() where T : new() { return new TableQuery<T>(this); }

        /// <summary>Rows as raw values: long, double, string, byte[] or null.</summary>
        public List<object[]> Query(string query, params object[] args) { return Rows(query, args, null).Cast<object[]>().ToList(); }

        public List<object> Query(ITableMapping map, string query, params object[] args) { return Rows(query, args, (TableMapping)map).ToList(); }

        public List<T> Query<T>(string query, params object[] args) where T : new() { return DeferredQuery<T>(query, args).ToList(); }

        public IEnumerable<object> DeferredQuery(ITableMapping map, string query, params object[] args) { return Rows(query, args, (TableMapping)map); }

        public IEnumerable<T> DeferredQuery<T>(string query, params object[] args) where T : new()
        {
            return Rows(query, args, (TableMapping)GetMapping(typeof(T))).Cast<T>();
        }

        public object Find(object pk, ITableMapping map)
        {
            var m = (TableMapping)map;
            return Query(m, "select * from \"" + m.TableName + "\" where \"" + m.PK.Name + "\" = ?", pk).FirstOrDefault();
        }

        public T Find<T>(object pk) where T : new() { return (T)(Find(pk, GetMapping(typeof(T))) ?? default(T)); }

        public T Get<T>(object pk) where T : new()
        {
            var found = Find(pk, GetMapping(typeof(T)));
            if (found == null) throw new InvalidOperationException("No " + typeof(T).Name + " with primary key " + pk);
            return (T)found;
        }

        // ---- changes ----

        public int Insert(object obj) { return Insert(obj, "", obj == null ? null : obj.GetType()); }
        public int Insert(object obj, string extra) { return Insert(obj, extra, obj == null ? null : obj.GetType()); }
        public int Insert(object obj, Type objType) { return Insert(obj, "", objType); }

        /// <summary>extra is e.g. "OR REPLACE"; an auto-increment key gets the new row id.</summary>
        public int Insert(object obj, string extra, Type objType)
        {
            if (obj == null || objType == null) return 0;
            var map = (TableMapping)GetMapping(objType);
            bool replace = string.Equals(extra, "OR REPLACE", StringComparison.OrdinalIgnoreCase);
            var cols = replace ? map.Columns : map.InsertColumns;
            var sql = cols.Length == 0
                ? string.Format("insert {0} into \"{1}\" default values", extra, map.TableName)
                : string.Format("insert {0} into \"{1}\"({2}) values ({3})", extra, map.TableName,
                    string.Join(",", cols.Select(c => "\"" + c.Name + "\"")), string.Join(",", cols.Select(c => "?")));
            int count = Execute(sql, cols.Select(c => c.GetValue(obj)).ToArray());
            if (map.HasAutoIncPK && count > 0)
                map.PK.SetValue(obj, Convert.ChangeType(Raw.LastInsertRowid(_db.Handle), map.PK.ColumnType, CultureInfo.InvariantCulture));
            return count;
        }

        public int InsertAll(IEnumerable objects, bool beginTransaction = true)
        {
            int count = 0;
            Action all = () => { foreach (var o in objects) count += Insert(o); };
            if (beginTransaction) RunInTransaction(all); else all();
            return count;
        }

        public int Update(object obj) { return obj == null ? 0 : Update(obj, obj.GetType()); }

        public int Update(object obj, Type objType)
        {
            if (obj == null || objType == null) return 0;
            var map = (TableMapping)GetMapping(objType);
            if (map.PK == null) throw new NotSupportedException("Cannot update " + map.TableName + ": it has no PK");
            var cols = map.Columns.Where(c => !c.IsPK).ToArray();
            if (cols.Length == 0) return 0;
            var args = cols.Select(c => c.GetValue(obj)).Concat(new[] { map.PK.GetValue(obj) }).ToArray();
            return Execute(string.Format("update \"{0}\" set {1} where \"{2}\" = ?", map.TableName,
                string.Join(",", cols.Select(c => "\"" + c.Name + "\" = ?")), map.PK.Name), args);
        }

        public int Delete(object objectToDelete)
        {
            var map = (TableMapping)GetMapping(objectToDelete.GetType());
            if (map.PK == null) throw new NotSupportedException("Cannot delete " + map.TableName + ": it has no PK");
            return Delete(map, map.PK.GetValue(objectToDelete));
        }

        public int Delete<T>(object primaryKey) { return Delete((TableMapping)GetMapping(typeof(T)), primaryKey); }

        int Delete(TableMapping map, object primaryKey)
        {
            // Unlike sqlite-net, Delete<T> reaches this without checking for a PK; sqlite-net
            // throws NotSupportedException for a table that has none, as Delete(object) does here.
            return Execute("delete from \"" + map.TableName + "\" where \"" + map.PK.Name + "\" = ?", primaryKey);
        }

        public int DeleteAll<T>() { return Execute("delete from \"" + GetMapping<T>().TableName + "\""); }

        // ---- reading rows through the engine's statements ----

        /// <summary>Runs the query; each row becomes an object of the mapping's type, or an object[] when map is null.</summary>
        IEnumerable<object> Rows(string query, object[] args, TableMapping map)
        {
            var stmt = Wrap(() => Raw.Prepare2(_db.Handle, query));
            try
            {
                for (int i = 0; args != null && i < args.Length; i++) Bind(stmt, i + 1, args[i]);
                int n = Raw.ColumnCount(stmt);
                var cols = new TableMapping.Column[n];
                if (map != null)
                    for (int i = 0; i < n; i++) cols[i] = map.FindColumn(Raw.ColumnName16(stmt, i));
                while (true)
                {
                    var r = Raw.Step(stmt);
                    if (r == Raw.Result.Done) yield break;
                    if (r != Raw.Result.Row) throw new SQLiteException(r + ": " + Raw.GetErrmsg(_db.Handle));
                    if (map == null)
                    {
                        var row = new object[n];
                        for (int i = 0; i < n; i++) row[i] = ReadRaw(stmt, i);
                        yield return row;
                        continue;
                    }
                    var obj = Activator.CreateInstance(map.MappedType);
                    for (int i = 0; i < n; i++)
                        if (cols[i] != null) Assign(obj, cols[i], Read(stmt, i, cols[i].ColumnType));
                    yield return obj;
                }
            }
            finally { Raw.Finalize(stmt); }
        }

        static object ReadRaw(SQLitePCL.sqlite3_stmt stmt, int i)
        {
            switch (Raw.ColumnType(stmt, i))
            {
                case Raw.ColType.Integer: return Raw.ColumnInt64(stmt, i);
                case Raw.ColType.Float: return Raw.ColumnDouble(stmt, i);
                case Raw.ColType.Text: return Raw.ColumnString(stmt, i);
                case Raw.ColType.Blob: return Raw.ColumnByteArray(stmt, i);
                default: return null;
            }
        }

        object Read(SQLitePCL.sqlite3_stmt stmt, int i, Type t)
        {
            var kind = Raw.ColumnType(stmt, i);
            if (kind == Raw.ColType.Null) return null;
            if (t == typeof(string)) return Raw.ColumnString(stmt, i);
            if (t == typeof(int)) return Raw.ColumnInt(stmt, i);
            if (t == typeof(bool)) return Raw.ColumnInt(stmt, i) != 0;
            if (t == typeof(long)) return Raw.ColumnInt64(stmt, i);
            if (t == typeof(double)) return Raw.ColumnDouble(stmt, i);
            if (t == typeof(float)) return (float)Raw.ColumnDouble(stmt, i);
            if (t == typeof(decimal)) return (decimal)Raw.ColumnDouble(stmt, i);
            if (t == typeof(byte)) return (byte)Raw.ColumnInt(stmt, i);
            if (t == typeof(sbyte)) return (sbyte)Raw.ColumnInt(stmt, i);
            if (t == typeof(short)) return (short)Raw.ColumnInt(stmt, i);
            if (t == typeof(ushort)) return (ushort)Raw.ColumnInt(stmt, i);
            if (t == typeof(uint)) return (uint)Raw.ColumnInt64(stmt, i);
            if (t == typeof(ulong)) return (ulong)Raw.ColumnInt64(stmt, i);
            if (t == typeof(byte[])) return Raw.ColumnByteArray(stmt, i);
            if (t == typeof(TimeSpan)) return TimeSpan.FromTicks(Raw.ColumnInt64(stmt, i));
            if (t == typeof(Guid)) return new Guid(Raw.ColumnString(stmt, i));
            if (t == typeof(DateTime))
                return kind == Raw.ColType.Integer ? new DateTime(Raw.ColumnInt64(stmt, i))
                    : DateTime.Parse(Raw.ColumnString(stmt, i), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            if (t.IsEnum)
                return kind == Raw.ColType.Text ? Enum.Parse(t, Raw.ColumnString(stmt, i)) : Enum.ToObject(t, Raw.ColumnInt64(stmt, i));
            throw new NotSupportedException("Don't know how to read " + t);
        }

        /// <summary>A model that implements IDataSetter is filled through its setters (by property name); others by reflection.</summary>
        static void Assign(object obj, TableMapping.Column col, object val)
        {
            if (val == null) return;
            var s = obj as IDataSetter;
            var t = col.PropertyInfo.PropertyType;
            var name = col.PropertyName;
            if (s == null) col.SetValue(obj, val);
            else if (t == typeof(int)) s.SetInt(name, (int)val);
            else if (t == typeof(float)) s.SetFloat(name, (float)val);
            else if (t == typeof(double)) s.SetDouble(name, (double)val);
            else if (t == typeof(bool)) s.SetBool(name, (bool)val);
            else if (t == typeof(string)) s.SetString(name, (string)val);
            else if (t == typeof(DateTime)) s.SetDateTime(name, (DateTime)val);
            else if (t == typeof(byte)) s.SetByte(name, (byte)val);
            else if (t == typeof(sbyte)) s.SetSByte(name, (sbyte)val);
            else if (t == typeof(short)) s.SetInt16(name, (short)val);
            else if (t == typeof(ushort)) s.SetUInt16(name, (ushort)val);
            else if (t == typeof(uint)) s.SetUInt32(name, (uint)val);
            else if (t == typeof(long)) s.SetLong(name, (long)val);
            else if (t == typeof(decimal)) s.SetDecimal(name, (decimal)val);
            else if (t == typeof(byte[])) s.SetByteArray(name, (byte[])val);
            else col.SetValue(obj, val);
        }

        /// <summary>Binds one parameter the way sqlite-net binds it in Execute.</summary>
        void Bind(SQLitePCL.sqlite3_stmt stmt, int index, object v)
        {
            if (v == null) Raw.BindNull(stmt, index);
            else if (v is string) Raw.BindText(stmt, index, (string)v, -1, NegativePointer);
            else if (v is bool) Raw.BindInt(stmt, index, (bool)v ? 1 : 0);
            else if (v is int || v is short || v is byte || v is sbyte || v is ushort || v is Enum) Raw.BindInt(stmt, index, Convert.ToInt32(v));
            else if (v is uint || v is long || v is ulong) Raw.BindInt64(stmt, index, Convert.ToInt64(v));
            else if (v is float || v is double || v is decimal) Raw.BindDouble(stmt, index, Convert.ToDouble(v));
            else if (v is TimeSpan) Raw.BindInt64(stmt, index, ((TimeSpan)v).Ticks);
            else if (v is DateTime)
            {
                if (StoreDateTimeAsTicks) Raw.BindInt64(stmt, index, ((DateTime)v).Ticks);
                else Raw.BindText(stmt, index, ((DateTime)v).ToString(DateTimeFormat, CultureInfo.InvariantCulture), -1, NegativePointer);
            }
            else if (v is byte[]) Raw.BindBlob(stmt, index, (byte[])v, ((byte[])v).Length, NegativePointer);
            else Raw.BindText(stmt, index, v.ToString(), -1, NegativePointer);
        }

        /// <summary>Errors of the engine reach the game as this namespace's SQLiteException.</summary>
        static T Wrap<T>(Func<T> work)
        {
            try { return work(); }
            catch (sqlitenet::SQLite.SQLiteException e) { throw new SQLiteException(e.Message, e); }
        }
    }
}
