// Stand-in for Xamarin.Forms: Command (an ICommand running an action).
using System;
using System.Windows.Input;

namespace Xamarin.Forms
{
    /// <summary>
    /// No canExecute overloads here: CanExecute always true, CanExecuteChanged never raised.
    /// </summary>
    public class Command : ICommand
    {
        readonly Action<object> _execute;
        public Command(Action<object> execute) { _execute = execute ?? throw new ArgumentNullException(nameof(execute)); }
        public Command(Action execute) : this(o => execute()) { if (execute == null) throw new ArgumentNullException(nameof(execute)); }
        public event EventHandler CanExecuteChanged;
        public bool CanExecute(object parameter) => true;
        public void Execute(object parameter) => _execute(parameter);
    }
}
