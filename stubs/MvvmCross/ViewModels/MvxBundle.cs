// Stand-in for MvvmCross's IMvxBundle / MvxBundle (Cirrious.MvvmCross.ViewModels): named string values,
// filled from an object's simple properties and read back into method parameters or an object.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace Cirrious.MvvmCross.ViewModels
{
    public interface IMvxBundle
    {
        IDictionary<string, string> Data { get; }
        void Write(object toStore);
        object Read(Type type);
        IEnumerable<object> CreateArgumentList(IEnumerable<ParameterInfo> requiredParameters, string debugText);
    }

    public class MvxBundle : IMvxBundle
    {
        public MvxBundle() : this(new Dictionary<string, string>()) { }

        public MvxBundle(IDictionary<string, string> data)
        {
            Data = data ?? new Dictionary<string, string>();
        }

        public IDictionary<string, string> Data { get; private set; }

        /// <summary>Stores each readable property of a simple type (string, number, bool, enum, Guid) as text.</summary>
        public void Write(object toStore)
        {
            if (toStore == null)
                return;
            var asDictionary = toStore as IDictionary<string, string>;
            if (asDictionary != null)
            {
                foreach (var pair in asDictionary)
                    Data[pair.Key] = pair.Value;
                return;
            }
            foreach (var property in toStore.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!property.CanRead || property.GetIndexParameters().Length > 0 || !MvxSimpleValues.IsSimple(property.PropertyType))
                    continue;
                Data[property.Name] = MvxSimpleValues.ToText(property.GetValue(toStore, null));
            }
        }

        /// <summary>A new object of the type, each settable simple property set from the value of its name.</summary>
        public object Read(Type type)
        {
            var result = Activator.CreateInstance(type);
            foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                string text;
                if (!property.CanWrite || !MvxSimpleValues.IsSimple(property.PropertyType) || !Data.TryGetValue(property.Name, out text))
                    continue;
                property.SetValue(result, MvxSimpleValues.FromText(text, property.PropertyType), null);
            }
            return result;
        }

        /// <summary>
        /// One value per parameter: a simple parameter from the value of its name (else its default);
        /// a lone class parameter is read as a whole object.
        /// </summary>
        public IEnumerable<object> CreateArgumentList(IEnumerable<ParameterInfo> requiredParameters, string debugText)
        {
            var parameters = new List<ParameterInfo>(requiredParameters);
            var result = new List<object>();
            if (parameters.Count == 1 && !MvxSimpleValues.IsSimple(parameters[0].ParameterType))
            {
                result.Add(Read(parameters[0].ParameterType));
                return result;
            }
            foreach (var parameter in parameters)
            {
                string text;
                if (Data.TryGetValue(parameter.Name, out text))
                    result.Add(MvxSimpleValues.FromText(text, parameter.ParameterType));
                else if (parameter.HasDefaultValue)
                    result.Add(parameter.DefaultValue);
                else
                    result.Add(parameter.ParameterType.IsValueType ? Activator.CreateInstance(parameter.ParameterType) : null);
            }
            return result;
        }
    }

    internal static class MvxSimpleValues
    {
        public static bool IsSimple(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)
                || type == typeof(Guid) || type == typeof(DateTime);
        }

        public static string ToText(object value)
        {
            if (value == null)
                return null;
            if (value is DateTime)
                return ((DateTime)value).ToString("o", CultureInfo.InvariantCulture);
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public static object FromText(string text, Type type)
        {
            var underlying = Nullable.GetUnderlyingType(type);
            if (text == null)
                return type.IsValueType && underlying == null ? Activator.CreateInstance(type) : null;
            type = underlying ?? type;
            if (type == typeof(string))
                return text;
            if (type.IsEnum)
                return Enum.Parse(type, text, true);
            if (type == typeof(Guid))
                return new Guid(text);
            if (type == typeof(DateTime))
                return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
