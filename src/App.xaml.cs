using System.Windows;

namespace VallaZa.Wpf.Crm2011RoleManager
{
	/// <summary>
	/// The program: it opens the main window.
	/// </summary>
	public partial class App : Application
	{
	}
}
