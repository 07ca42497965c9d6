/*
 * Each static field is one converter instance shared by every binding that names it. Most are a
 * Lambda wrapping a function of the bound value and the converter parameter. The comparison
 * converters return bools, and EqualTo and NotEqualTo rely on AreEqual for numeric matching.
 */
using System;
using System.Globalization;
using Cirrious.CrossCore.Converters;

/// <summary>
/// The value converters that bindings name as Converters.X; the binding's converter parameter is
/// the format or the value compared with.
/// </summary>
public static class Converters
{
	/// <summary>
	/// The parameter is the format and the value fills {0}, so "{0} coins" with 5 gives "5 coins".
	/// </summary>
	public static readonly IMvxValueConverter StringFormat = new Lambda((v, p) => string.Format((string)p, v));
	public static readonly IMvxValueConverter Not = new Lambda((v, p) => !System.Convert.ToBoolean(v));
	public static readonly IMvxValueConverter NotNull = new Lambda((v, p) => v != null);
	public static readonly IMvxValueConverter IsNull = new Lambda((v, p) => v == null);
	public static readonly IMvxValueConverter EqualTo = new Lambda((v, p) => AreEqual(v, p));
	public static readonly IMvxValueConverter NotEqualTo = new Lambda((v, p) => !AreEqual(v, p));
	/// <summary>
	/// Both sides are converted to double, so an int 5 with parameter 5 gives false here and true
	/// for GreaterThanOrEqualTo.
	/// </summary>
	public static readonly IMvxValueConverter GreaterThan = new Lambda((v, p) => System.Convert.ToDouble(v) > System.Convert.ToDouble(p));
	public static readonly IMvxValueConverter GreaterThanOrEqualTo = new Lambda((v, p) => System.Convert.ToDouble(v) >= System.Convert.ToDouble(p));
	public static readonly IMvxValueConverter TimerText = new global::TimerTextConverter();
	public static readonly IMvxValueConverter BoosterTimerTextConverter = new global::BoosterTimerTextConverter();
	public static readonly IMvxValueConverter QtyTextConverter = new global::QtyTextConverter();
	public static readonly IMvxValueConverter ContestVoteTimerText = new global::ContestVoteTimerTextConverter();

	/// <summary>Formats a number with the parameter as its format, e.g. "N0".</summary>
	public class DecimalFormat : MvxValueConverter
	{
		public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// The value must implement IFormattable, and the binding's culture is used, so 1234
			// with "N0" in en-US gives "1,234".
			return ((IFormattable)value).ToString((string)parameter, culture);
		}
	}

	// Numbers compare by value whatever their types (an int property with a long parameter).
	static bool AreEqual(object value, object parameter)
	{
		// Enums and strings go to Equals instead, so an enum never matches its int and "3" never
		// matches 3.
		if (value != null && parameter != null && !(value is Enum) && !(parameter is Enum)
			&& value is IConvertible && parameter is IConvertible && !(value is string) && !(parameter is string))
		{
			return System.Convert.ToDouble(value) == System.Convert.ToDouble(parameter);
		}
		return Equals(value, parameter);
	}

	/// <summary>
	/// Ignores the target type and culture and passes only value and parameter to the function.
	/// </summary>
	class Lambda : MvxValueConverter
	{
		readonly Func<object, object, object> _convert;

		public Lambda(Func<object, object, object> convert)
		{
			_convert = convert;
		}

		public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return _convert(value, parameter);
		}
	}
}
