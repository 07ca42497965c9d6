// Stand-in for the sqlite-net fork's TableMapping: a model type's table and columns, read from the attributes in this folder.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace SQLite
{
    public class TableMapping : ITableMapping
    {
        public Type MappedType { get; private set; }
        public string TableName { get; private set; }
        public Column[] Columns { get; private set; }
        public Column PK { get; private set; }
        public bool HasAutoIncPK { get { return PK != null && PK.IsAutoInc; } }
        public Column[] InsertColumns { get { return Columns.Where(c => !c.IsAutoInc).ToArray(); } }

        public TableMapping(Type type)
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

        public Column FindColumn(string columnName)
        {
            return Columns.FirstOrDefault(c => string.Equals(c.Name, columnName, StringComparison.OrdinalIgnoreCase));
        }

        public Column FindColumnWithPropertyName(string propertyName)
        {
            return Columns.FirstOrDefault(c => c.PropertyName == propertyName);
        }

        public class Column
        {
            public PropertyInfo PropertyInfo { get; private set; }
            public string Name { get; private set; }
            public string PropertyName { get { return PropertyInfo.Name; } }
            public Type ColumnType { get; private set; }
            public bool IsPK { get; private set; }
            public bool IsAutoInc { get; private set; }
            public bool IsNullable { get; private set; }
            public int? MaxStringLength { get; private set; }
            public string Collation { get; private set; }
            public IEnumerable<IndexedAttribute> Indices { get; private set; }

            public Column(PropertyInfo prop)
            {
                PropertyInfo = prop;
                var col = prop.GetCustomAttribute<ColumnAttribute>(true);
                Name = col != null && !string.IsNullOrEmpty(col.Name) ? col.Name : prop.Name;
                ColumnType = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;
                IsPK = prop.GetCustomAttribute<PrimaryKeyAttribute>(true) != null;
                IsAutoInc = prop.GetCustomAttribute<AutoIncrementAttribute>(true) != null;
                IsNullable = !IsPK && prop.GetCustomAttribute<NotNullAttribute>(true) == null;
                var max = prop.GetCustomAttribute<MaxLengthAttribute>(true);
                MaxStringLength = max != null ? max.Value : (int?)null;
                var coll = prop.GetCustomAttribute<CollationAttribute>(true);
                Collation = coll != null ? coll.Value : "";
                Indices = prop.GetCustomAttributes<IndexedAttribute>(true).ToArray();
            }

            public object GetValue(object obj) { return PropertyInfo.GetValue(obj, null); }

            public void SetValue(object obj, object val) { PropertyInfo.SetValue(obj, val, null); }

            /// <summary>The column's declaration in CREATE TABLE / ALTER TABLE.</summary>
            public string SqlDecl(bool storeDateTimeAsTicks)
            {
                var decl = "\"" + Name + "\" " + SqlType(storeDateTimeAsTicks);
                if (IsPK) decl += " primary key";
                if (IsAutoInc) decl += " autoincrement";
                if (!IsNullable) decl += " not null";
                if (!string.IsNullOrEmpty(Collation)) decl += " collate " + Collation;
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
                if (t == typeof(string)) return MaxStringLength.HasValue ? "varchar(" + MaxStringLength.Value + ")" : "varchar";
                throw new NotSupportedException("Don't know about " + t);
            }
        }
    }
}
