// Stand-in of the XAML behaviors library (Microsoft.Xaml.Behaviors.Wpf is not served here).
using System.Windows;
using System.Windows.Input;

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>
    /// Executes Command when its trigger fires, if the command can execute. The parameter is
    /// CommandParameter when set; otherwise the trigger's parameter (the event's arguments) when
    /// PassEventArgsToCommand is true, else null.
    /// </summary>
    public sealed class InvokeCommandAction : TriggerAction
    {
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register(nameof(Command), typeof(ICommand), typeof(InvokeCommandAction));

        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.Register(nameof(CommandParameter), typeof(object), typeof(InvokeCommandAction));

        public static readonly DependencyProperty PassEventArgsToCommandProperty =
            DependencyProperty.Register(nameof(PassEventArgsToCommand), typeof(bool), typeof(InvokeCommandAction),
                new FrameworkPropertyMetadata(false));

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

        public bool PassEventArgsToCommand
        {
            get => (bool)GetValue(PassEventArgsToCommandProperty);
            set => SetValue(PassEventArgsToCommandProperty, value);
        }

        protected override void Invoke(object? parameter)
        {
            ICommand? command = Command;
            if (command is null)
            {
                return;
            }

            object? argument = ReadLocalValue(CommandParameterProperty) != DependencyProperty.UnsetValue
                ? CommandParameter
                : PassEventArgsToCommand ? parameter : null;
            if (command.CanExecute(argument))
            {
                command.Execute(argument);
            }
        }
    }
}
