using Cirrious.CrossCore.Converters;
using System;
using System.Globalization;

/// <summary>
/// Zero or negative quantities show nothing, so the label disappears.
/// </summary>
public class QtyTextConverter : MvxValueConverter
{
    public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var qty = System.Convert.ToInt32(value);
        if (qty <= 0)
        {
            return string.Empty;
        }
        return string.Format("Qty x{0}", qty.ToString());
    }
}
