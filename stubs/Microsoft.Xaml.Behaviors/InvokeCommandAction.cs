// Stand-in of the XAML behaviors library (Microsoft.Xaml.Behaviors.Wpf is not served here).
using System.Windows;
using System.Windows.Input;

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>
    /// Executes Command with CommandParameter when its trigger fires, if the command can execute.
    /// </summary>
    public sealed class InvokeCommandAction : TriggerAction
    {
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register(nameof(Command), typeof(ICommand), typeof(InvokeCommandAction));

        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.Register(nameof(CommandParameter), typeof(object), typeof(InvokeCommandAction));

        public ICommand? Command
        {
            get => (ICommand?)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object? CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        /// <summary>
        /// Unlike the library's action, this one runs even while detached and gets no trigger
        /// parameter to pass on.
        /// </summary>
        protected override void Invoke()
        {
            ICommand? command = Command;
            if (command is null)
            {
                return;
            }

            object? argument = CommandParameter;
            if (command.CanExecute(argument))
            {
                command.Execute(argument);
            }
        }
    }
}
