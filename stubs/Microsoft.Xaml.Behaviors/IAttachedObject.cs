// Stand-in of the XAML behaviors library (Microsoft.Xaml.Behaviors.Wpf is not served here).
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>
    /// An object that is attached to one element at a time (a trigger or an action).
    /// </summary>
    public interface IAttachedObject
    {
        DependencyObject? AssociatedObject { get; }

        void Attach(DependencyObject dependencyObject);

        void Detach();
    }
}
