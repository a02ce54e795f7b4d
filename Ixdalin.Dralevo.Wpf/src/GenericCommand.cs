using System;
using System.Windows.Input;

namespace Ixdalin.Dralevo.Wpf
{
    /// <summary>
    /// Command that runs an action; it can always execute.
    /// </summary>
    public class GenericCommand : ICommand
    {
        private readonly Action execute;

        public GenericCommand(Action execute)
        {
            this.execute = execute;
        }

        public event EventHandler? CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object? parameter) => true;

        public void Execute(object? parameter) => execute();
    }
}
