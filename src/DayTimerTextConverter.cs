/*
 * Formats a duration in seconds as a day/hour/minute/second label, showing at most as many units
 * as the int cap passed in the binding parameter. A zero result, including for negative or
 * sub-second input, falls back to "0s".
 */
using Cirrious.CrossCore.Converters;
using System;

using System.Globalization;
using System.Text;

public class DayTimerTextConverter : MvxValueConverter
{
    public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var timeSpan = TimeSpan.FromSeconds(System.Convert.ToDouble(value));
        var enabledTotal = 0;
        var total = parameter == null ? 0 : (int)parameter;

        var result = new StringBuilder();
        // Trace with cap 2 and 90061 s. Days is 1, so "1d" is written and the count becomes 1.
        // Hours follows because 1 < 2, writing "1h" and bringing the count to 2. Minutes and
        // seconds are then closed, giving "1d1h".
        if ((enabledTotal > 0 && enabledTotal < total) || (enabledTotal == 0 && timeSpan.TotalDays >= 1))
        {
            if (total == 1)
            { 
                result.AppendFormat("{0:0.#}d", timeSpan.TotalDays);
            }
            else
            {
                result.AppendFormat("{0:0}d", (int)timeSpan.TotalDays);
            }
            if (total >= 0)
            {
                enabledTotal += 1;
            }
        }
        if ((enabledTotal > 0 && enabledTotal < total) || (enabledTotal == 0 && timeSpan.Hours >= 1))
        {
            if (total == 1)
            {
                result.AppendFormat("{0:0.#}h", timeSpan.TotalHours);
            }
            else
            {
                result.AppendFormat("{0:0}h", timeSpan.Hours);
            }
            if (total >= 0)
            {
                enabledTotal += 1;
            }
        }
        // After the first unit, later units appear even when zero. With cap 3, 86460 s gives
        // "1d0h1m".
        if ((enabledTotal > 0 && enabledTotal < total) || (enabledTotal == 0 && timeSpan.Minutes > 0))
        {
            result.AppendFormat("{0:0}m", timeSpan.Minutes);
            if (total >= 0)
            {
                enabledTotal += 1;
            }
        }
        if ((enabledTotal > 0 && enabledTotal < total) || (enabledTotal == 0 && timeSpan.Seconds > 0))
        {
            result.AppendFormat("{0:0}s", timeSpan.Seconds);
            if (total >= 0)
            {
                enabledTotal += 1;
            }
        }
        if (result.Length == 0)
        {
            return "0s";
        }
        return result.ToString();
    }
}
