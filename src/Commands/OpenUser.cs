/*
 * Opens the user picker through its static Open method; nothing else happens here.
 */
using VallaZa.Wpf.Crm2011RoleManager.Windows;

namespace VallaZa.Wpf.Crm2011RoleManager.Commands
{
	public class OpenUser : AbsractConnectedCommand
	{
		public override void Execute(object parameter)
		{
            UserPicker.Open();
		}
	}
}
