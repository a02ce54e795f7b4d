// Stand-in of the XAML behaviors library (Microsoft.Xaml.Behaviors.Wpf is not served here).
using System;
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>
    /// An action of a trigger, attached to the trigger's element and invoked when the trigger fires.
    /// </summary>
    public abstract class TriggerAction : Freezable, IAttachedObject
    {
        public DependencyObject? AssociatedObject { get; private set; }

        public void Attach(DependencyObject dependencyObject)
        {
            if (ReferenceEquals(dependencyObject, AssociatedObject))
            {
                return;
            }

            if (AssociatedObject is not null)
            {
                throw new InvalidOperationException("The action is already attached to another element.");
            }

            AssociatedObject = dependencyObject;
            OnAttached();
        }

        public void Detach()
        {
            OnDetaching();
            AssociatedObject = null;
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }

        internal void CallInvoke() => Invoke();

        protected abstract void Invoke();

        protected override Freezable CreateInstanceCore() => (Freezable)Activator.CreateInstance(GetType())!;
    }
}
