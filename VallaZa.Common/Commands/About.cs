/*
 * Command that is always enabled and shows the entry assembly's name and version in a message box
 * owned by the main window.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Input;

namespace VallaZa.Wpf.Common.Commands
{
    /// <summary>
    /// Shows the running program's name and version.
    /// </summary>
    public class About : ICommand
    {
        /// <summary>
        /// The event has empty accessors because CanExecute never changes.
        /// </summary>
        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            var name = Assembly.GetEntryAssembly().GetName();
            MessageBox.Show(Application.Current.MainWindow, name.Name + "\nVersion " + name.Version, "About " + name.Name);
        }
    }
}
