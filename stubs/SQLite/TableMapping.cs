// Stand-in for the sqlite-net fork's TableMapping: a model type's table and columns, read from the attributes in this folder.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace SQLite
{
    public class TableMapping : ITableMapping
    {
        internal Type MappedType { get; private set; }
        public string TableName { get; private set; }
        public Column[] Columns { get; private set; }
        internal Column PK { get; private set; }
        internal bool HasAutoIncPK { get { return PK != null && PK.IsAutoInc; } }
        internal Column[] InsertColumns { get { return Columns.Where(c => !c.IsAutoInc).ToArray(); } }

        internal TableMapping(Type type)
        {
            MappedType = type;
            var table = type.GetCustomAttribute<TableAttribute>(true);
            TableName = table != null && !string.IsNullOrEmpty(table.Name) ? table.Name : type.Name;
            Columns = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0
                    && p.GetCustomAttribute<IgnoreAttribute>(true) == null)
                .Select(p => new Column(p)).ToArray();
            PK = Columns.FirstOrDefault(c => c.IsPK);
        }

        internal Column FindColumn(string columnName)
        {
            return Columns.FirstOrDefault(c => string.Equals(c.Name, columnName, StringComparison.OrdinalIgnoreCase));
        }

        public class Column
        {
            internal PropertyInfo PropertyInfo { get; private set; }
            public string Name { get; private set; }
            internal string PropertyName { get { return PropertyInfo.Name; } }
            internal Type ColumnType { get; private set; }
            internal bool IsPK { get; private set; }
            internal bool IsAutoInc { get; private set; }
            internal bool IsIndexed { get; private set; }

            internal Column(PropertyInfo prop)
            {
                PropertyInfo = prop;
                var col = prop.GetCustomAttribute<ColumnAttribute>(true);
                Name = col != null && !string.IsNullOrEmpty(col.Name) ? col.Name : prop.Name;
                ColumnType = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;
                IsPK = prop.GetCustomAttribute<PrimaryKeyAttribute>(true) != null;
                IsAutoInc = prop.GetCustomAttribute<AutoIncrementAttribute>(true) != null;
                IsIndexed = prop.GetCustomAttribute<IndexedAttribute>(true) != null;
            }

            internal object GetValue(object obj) { return PropertyInfo.GetValue(obj, null); }

            internal void SetValue(object obj, object val) { PropertyInfo.SetValue(obj, val, null); }

            /// <summary>The column's declaration in CREATE TABLE / ALTER TABLE.</summary>
            internal string SqlDecl(bool storeDateTimeAsTicks)
            {
                // Only primary key and autoincrement are added here. sqlite-net also appends not
                // null for a primary key or a NotNull column, and a collate clause when one is
                // set.
                var decl = "\"" + Name + "\" " + SqlType(storeDateTimeAsTicks);
                if (IsPK) decl += " primary key";
                if (IsAutoInc) decl += " autoincrement";
                return decl;
            }

            string SqlType(bool storeDateTimeAsTicks)
            {
                var t = ColumnType;
                if (t == typeof(bool) || t == typeof(byte) || t == typeof(sbyte) || t == typeof(short) || t == typeof(ushort)
                    || t == typeof(int) || t == typeof(uint) || t.IsEnum) return "integer";
                if (t == typeof(long) || t == typeof(ulong) || t == typeof(TimeSpan)) return "bigint";
                if (t == typeof(float) || t == typeof(double) || t == typeof(decimal)) return "float";
                if (t == typeof(DateTime)) return storeDateTimeAsTicks ? "bigint" : "datetime";
                if (t == typeof(byte[])) return "blob";
                if (t == typeof(Guid)) return "varchar(36)";
                if (t == typeof(string)) return "varchar";
                throw new NotSupportedException("Don't know about " + t);
            }
        }
    }
}
