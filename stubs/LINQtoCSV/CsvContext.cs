// Stand-in for LINQtoCSV's CsvContext: reads a CSV file into records (quoted fields, header names or field order, culture).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace LINQtoCSV
{
    public class CsvContext
    {
        class Member
        {
            public string Name;
            public bool CanBeNull = true;
            public int Index = int.MaxValue;
            public Type Type;
            public Action<object, object> Set;
        }

        /// <summary>Records are read lazily, as the result is enumerated.</summary>
        public IEnumerable<T> Read<T>(string fileName, CsvFileDescription fileDescription) where T : class, new()
        {
            using (var reader = new StreamReader(fileName))
                foreach (var record in Read<T>(reader, fileDescription, fileName)) yield return record;
        }

        IEnumerable<T> Read<T>(TextReader reader, CsvFileDescription desc, string fileName) where T : class, new()
        {
            var culture = CultureInfo.GetCultureInfo(desc.FileCultureName ?? "");
            var members = Members(typeof(T), desc.EnforceCsvColumnAttribute);
            var errors = new List<Exception>();
            Member[] columns = null;
            int line = 0;
            foreach (var fields in Rows(reader, desc.SeparatorChar))
            {
                line++;
                if (columns == null)
                {
                    if (desc.FirstLineHasColumnNames)
                    {
                        columns = fields.Select(f => members.FirstOrDefault(m => m.Name == f.Trim())).ToArray();
                        var unknown = fields.Where((f, i) => columns[i] == null && f.Trim().Length > 0).ToList();
                        if (unknown.Count > 0)
                            throw new LINQtoCSVException(string.Format("{0}: column {1} matches no member of {2}", fileName, unknown[0], typeof(T).Name));
                        continue;
                    }
                    columns = members.OrderBy(m => m.Index).ToArray();
                }
                var record = new T();
                bool ok = true;
                if (fields.Count > columns.Length && !desc.IgnoreTooManyDataFieldsException)
                {
                    errors.Add(new LINQtoCSVException(string.Format("{0} line {1}: {2} fields, {3} expected", fileName, line, fields.Count, columns.Length)));
                    ok = false;
                }
                for (int i = 0; ok && i < columns.Length; i++)
                {
                    var m = columns[i];
                    if (m == null) continue;
                    var text = i < fields.Count ? fields[i] : "";
                    if (text.Trim().Length == 0)
                    {
                        if (m.CanBeNull) continue;
                        errors.Add(new LINQtoCSVException(string.Format("{0} line {1}: required field {2} is empty", fileName, line, m.Name)));
                        ok = false;
                        break;
                    }
                    try { m.Set(record, Convert(text, m.Type, culture)); }
                    catch (Exception e) when (e is FormatException || e is OverflowException || e is ArgumentException)
                    {
                        errors.Add(new LINQtoCSVException(string.Format("{0} line {1}: \"{2}\" is no {3} for {4}", fileName, line, text, m.Type.Name, m.Name)));
                        ok = false;
                    }
                }
                if (errors.Count >= desc.MaximumNbrExceptions) throw new AggregatedException(fileName, errors);
                if (ok) yield return record;
            }
            if (errors.Count > 0) throw new AggregatedException(fileName, errors);
        }

        static List<Member> Members(Type type, bool enforceAttribute)
        {
            var list = new List<Member>();
            // Only writable public properties are mapped in this stub, while LINQtoCSV also maps
            // public fields of the data class.
            foreach (var prop in type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanWrite))
            {
                var attr = prop.GetCustomAttribute<CsvColumnAttribute>(true);
                if (attr == null && enforceAttribute) continue;
                var m = new Member { Name = attr != null && !string.IsNullOrEmpty(attr.Name) ? attr.Name : prop.Name, Type = prop.PropertyType };
                if (attr != null) { m.CanBeNull = attr.CanBeNull; m.Index = attr.FieldIndex; }
                m.Set = (o, v) => prop.SetValue(o, v);
                list.Add(m);
            }
            return list;
        }

        static object Convert(string text, Type type, CultureInfo culture)
        {
            var t = Nullable.GetUnderlyingType(type) ?? type;
            if (t == typeof(string)) return text;
            text = text.Trim();
            if (t.IsEnum) return Enum.Parse(t, text, true);
            if (t == typeof(DateTime)) return DateTime.Parse(text, culture);
            if (t == typeof(Guid)) return Guid.Parse(text);
            if (t == typeof(bool)) return bool.Parse(text);
            // Numbers always parse with NumberStyles.Any here, whatever NumberStyle the column's
            // CsvColumn attribute sets, unlike LINQtoCSV, which parses with that attribute's
            // style.
            if (t == typeof(double) || t == typeof(float)) return System.Convert.ChangeType(double.Parse(text, NumberStyles.Any, culture), t);
            if (t.IsPrimitive || t == typeof(decimal))
            {
                var number = decimal.Parse(text, NumberStyles.Any, culture);
                if (t != typeof(decimal) && number != decimal.Truncate(number)) throw new FormatException(text + " is no whole number");
                return System.Convert.ChangeType(number, t);
            }
            return System.Convert.ChangeType(text, t, culture);
        }

        /// <summary>Splits the text into rows of fields: quoted fields may hold separators, line breaks and doubled quotes; blank lines are skipped.</summary>
        static IEnumerable<List<string>> Rows(TextReader reader, char separator)
        {
            var fields = new List<string>();
            var field = new StringBuilder();
            bool quoted = false, wasQuoted = false;
            int c;
            while ((c = reader.Read()) != -1)
            {
                char ch = (char)c;
                if (quoted)
                {
                    if (ch != '"') field.Append(ch);
                    else if (reader.Peek() == '"') { reader.Read(); field.Append('"'); }
                    else quoted = false;
                }
                else if (ch == '"') { quoted = wasQuoted = true; }
                else if (ch == separator) { fields.Add(Finish(field, wasQuoted)); wasQuoted = false; }
                else if (ch == '\r' || ch == '\n')
                {
                    if (ch == '\r' && reader.Peek() == '\n') reader.Read();
                    fields.Add(Finish(field, wasQuoted));
                    wasQuoted = false;
                    if (fields.Count > 1 || fields[0].Length > 0) yield return fields;
                    fields = new List<string>();
                }
                else field.Append(ch);
            }
            if (field.Length > 0 || fields.Count > 0 || wasQuoted)
            {
                fields.Add(Finish(field, wasQuoted));
                yield return fields;
            }
        }

        static string Finish(StringBuilder field, bool wasQuoted)
        {
            var s = field.ToString();
            field.Clear();
            return wasQuoted ? s : s.Trim();
        }
    }
}
