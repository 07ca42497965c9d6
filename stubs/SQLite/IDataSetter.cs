// Stand-in for the sqlite-net fork's IDataSetter: rows are loaded into a model through these setters (keyed by property name).
using System;

namespace SQLite
{
    public interface IDataSetter
    {
        void SetInt(string columnName, int value);
        void SetFloat(string columnName, float value);
        void SetDouble(string columnName, double value);
        void SetBool(string columnName, bool value);
        void SetString(string columnName, string value);
        void SetDateTime(string columnName, DateTime value);
        void SetByte(string columnName, byte value);
        void SetSByte(string columnName, sbyte value);
        void SetInt16(string columnName, short value);
        void SetUInt16(string columnName, ushort value);
        void SetUInt32(string columnName, uint value);
        void SetLong(string columnName, long value);
        void SetDecimal(string columnName, decimal value);
        void SetByteArray(string columnName, byte[] value);
    }
}
