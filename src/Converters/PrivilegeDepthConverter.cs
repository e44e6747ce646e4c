/*
 * Maps a privilege depth, given as the enum, an int or a name, to the pack URI of an icon image
 * for WPF binding. Conversion works one way only.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Microsoft.Crm.Sdk.Messages;

namespace VallaZa.Wpf.Crm2011RoleManager.Converters
{
	public class PrivilegeDepthConverter : IValueConverter
	{
		/// <summary>
		/// Lets code call the conversion without binding arguments, which the four-argument form
		/// ignores.
		/// </summary>
		public object Convert(object value)
		{
			return this.Convert(value, null, null, null);
		}

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			var pd = (PrivilegeDepth?)null;
			if (value != null)
			{
				if (value is PrivilegeDepth)
				{
					pd = (PrivilegeDepth)value;
				}
				// An int unboxes directly to the enum, so a number outside the defined depths
				// reaches the final null return.
				if (value is int)
				{
					pd = (PrivilegeDepth)value;
				}
				if (value is string)
				{
					// Names match case-insensitively, so "deep" gives Deep, while an unknown name
					// makes Enum.Parse throw.
					pd = (PrivilegeDepth)Enum.Parse(typeof(PrivilegeDepth), value.ToString(), ignoreCase: true);
				}
			}
			// Null, or a value of any other type, leaves no depth and shows the none icon.
			if (pd.HasValue == false)
			{
				return @"/MSCRMRoleManager;component/Resources/None.png";
			}
			if (pd.Value == PrivilegeDepth.Basic)
			{
				return @"/MSCRMRoleManager;component/Resources/User.png";

			}
			if (pd.Value == PrivilegeDepth.Local)
			{
				return @"/MSCRMRoleManager;component/Resources/BusinessUnit.png";
			}
			if (pd.Value == PrivilegeDepth.Deep)
			{
				return @"/MSCRMRoleManager;component/Resources/ParentChild.png";
			}
			if (pd.Value == PrivilegeDepth.Global)
			{
				return @"/MSCRMRoleManager;component/Resources/Organization.png";
			}
			// Only an undefined value lands here, returning no path rather than the "none" icon.
			return null;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
