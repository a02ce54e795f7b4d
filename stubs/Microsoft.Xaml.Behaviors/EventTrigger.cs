// Stand-in of the XAML behaviors library (Microsoft.Xaml.Behaviors.Wpf is not served here).
using System;
using System.Reflection;
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>
    /// Fires when the element it is attached to raises the event named by EventName (default
    /// "Loaded").
    /// </summary>
    public class EventTrigger : TriggerBase
    {
        public static readonly DependencyProperty EventNameProperty =
            DependencyProperty.Register(nameof(EventName), typeof(string), typeof(EventTrigger),
                new FrameworkPropertyMetadata("Loaded"));

        private EventInfo? hookedEvent;
        private Delegate? handler;

        public string EventName
        {
            get => (string)GetValue(EventNameProperty);
            set => SetValue(EventNameProperty, value);
        }

        protected override void OnAttached() => Hook();

        protected override void OnDetaching() => Unhook();

        private void Hook()
        {
            object source = AssociatedObject!;
            hookedEvent = source.GetType().GetEvent(EventName)
                ?? throw new ArgumentException($"{source.GetType().Name} has no event {EventName}.");
            // OnEvent takes (object, EventArgs), which any event handler type with an EventArgs
            // argument can be bound to.
            MethodInfo onEvent = typeof(EventTrigger).GetMethod(nameof(OnEvent), BindingFlags.Instance | BindingFlags.NonPublic)!;
            handler = Delegate.CreateDelegate(hookedEvent.EventHandlerType!, this, onEvent);
            hookedEvent.AddEventHandler(source, handler);
        }

        private void Unhook()
        {
            if (hookedEvent is not null && handler is not null && AssociatedObject is not null)
            {
                hookedEvent.RemoveEventHandler(AssociatedObject, handler);
            }

            hookedEvent = null;
            handler = null;
        }

        private void OnEvent(object? sender, EventArgs e) => InvokeActions();
    }
}
