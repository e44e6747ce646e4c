using System;
using System.Windows.Input;
using VallaZa.Wpf.Common;

namespace VallaZa.Wpf.Crm2011RoleManager.Commands
{
	/// <summary>
	/// Base of the program's commands: always enabled unless a subclass says otherwise, and asked
	/// again whenever WPF requeries its commands.
	/// </summary>
	public abstract class AbsractCommand : ICommand, IRaiseCanExecuteChanged
	{
		public event EventHandler CanExecuteChanged
		{
			add { CommandManager.RequerySuggested += value; }
			remove { CommandManager.RequerySuggested -= value; }
		}

		public virtual bool CanExecute(object parameter)
		{
			return true;
		}

		public abstract void Execute(object parameter);

		public void RaiseCanExecuteChanged()
		{
			CommandManager.InvalidateRequerySuggested();
		}
	}
}
