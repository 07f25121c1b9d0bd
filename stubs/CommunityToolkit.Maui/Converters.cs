// Stands in for CommunityToolkit.Maui's converters (the package is not served): only the members the app uses.
using System.Globalization;
using Microsoft.Maui.Controls;

namespace CommunityToolkit.Maui.Converters;

/// <summary>
/// Holds only three of the toolkit's conditions; its Exact, GreaterThan and LessThan, which compare
/// the true values against a count, are absent here.
/// </summary>
public enum MultiBindingCondition { None, All, Any }

public class InvertedBoolConverter : IValueConverter
{
	public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is false;
	public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => value is false;
}

public class IsEqualConverter : IValueConverter
{
	public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => Equals(value, parameter);
	public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
}

public class IsNotNullConverter : IValueConverter
{
	public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is not null;
	public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
}

public class IsNullConverter : IValueConverter
{
	public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is null;
	public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
}

/// <summary>True when the bound booleans meet <see cref="ConditionType"/>: all true, any true, or (None) none true.</summary>
public class VariableMultiValueConverter : IMultiValueConverter
{
	public MultiBindingCondition ConditionType { get; set; }

	public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
	{
		if (values is null || values.Length == 0)
			return false;
		var verdadeiros = values.Count(v => v is true);
		return ConditionType switch
		{
			MultiBindingCondition.All => verdadeiros == values.Length,
			MultiBindingCondition.Any => verdadeiros > 0,
			_ => verdadeiros == 0
		};
	}

	public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => throw new NotSupportedException();
}
