/*
 * Keeps commands in a dictionary by name, either given ready made or wrapped from an action in a
 * private command that is always enabled.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace VallaZa.Wpf.Common
{
    /// <summary>
    /// Commands by name, so a view binds to them as Commands[Name].
    /// </summary>
    public class CommandMap
    {
        private Dictionary<string, ICommand> _commands = new Dictionary<string, ICommand>();

        public Dictionary<string, ICommand> Commands { get { return _commands; } }

        public void AddCommand(string name, ICommand command)
        {
            // Dictionary.Add throws ArgumentException when the name is already taken, so each name
            // can be added only once.
            _commands.Add(name, command);
        }

        /// <summary>
        /// The action becomes a command that can always run.
        /// </summary>
        public void AddCommand(string name, Action<object> execute)
        {
            _commands.Add(name, new ActionCommand(execute));
        }

        private class ActionCommand : ICommand
        {
            private Action<object> _execute;

            public ActionCommand(Action<object> execute)
            {
                _execute = execute;
            }

            /// <summary>
            /// Handlers are dropped because CanExecute never changes, so there is nothing to
            /// notify.
            /// </summary>
            public event EventHandler CanExecuteChanged { add { } remove { } }

            public bool CanExecute(object parameter)
            {
                return true;
            }

            public void Execute(object parameter)
            {
                // A null action surfaces only here, as a NullReferenceException when the command
                // runs.
                _execute(parameter);
            }
        }
    }
}
