using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace RENNOTIX.Apps.ResourceAnalyzer.Converter
{
    /// <summary>
    /// One command that runs several: it can execute when all of them can, and runs them in order.
    /// </summary>
    public class CompositeCommand : ICommand
    {
        private readonly List<ICommand> commands = new List<ICommand>();

        public IList<ICommand> Commands
        {
            get { return commands; }
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return commands.All(command => command.CanExecute(parameter));
        }

        public void Execute(object parameter)
        {
            foreach (ICommand command in commands)
            {
                command.Execute(parameter);
            }
        }
    }
}
