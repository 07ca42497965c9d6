/*
 * Converts a seconds value bound from the view model into a label such as "3h20m". The first
 * nonzero unit from days downward starts the text, and later units follow until the int cap in the
 * parameter is reached. An empty result becomes "0s".
 */
using Cirrious.CrossCore.Converters;
using System;

using System.Globalization;
using System.Text;

public class TimerTextConverter : MvxValueConverter
{
    public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var timeSpan = TimeSpan.FromSeconds(System.Convert.ToDouble(value));
        var enabledTotal = 0;
        var total = parameter == null ? 0 : (int)parameter;

        var result = new StringBuilder();
        if ((enabledTotal > 0 && enabledTotal < total) || (enabledTotal == 0 && timeSpan.TotalDays >= 1))
        {
            if (total == 1)
            { 
                // With a cap of 1, days and hours keep one decimal, so 129600 s gives "1.5d"
                // and 5400 s "1.5h".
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
                // This line is reached only when no day was written. With a cap of 1, a written
                // day sets enabledTotal to 1 and closes every later unit, so TotalHours here is
                // below 24.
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
            // Reached for 0, negative values and fractions such as 0.4 s, because each unit test
            // then fails.
            return "0s";
        }
        return result.ToString();
    }
}
