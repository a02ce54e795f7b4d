// Stand-in of the XAML behaviors library (Microsoft.Xaml.Behaviors.Wpf is not served here).
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>
    /// The attached collection Interaction.Triggers. XAML fills it through the getter, which creates
    /// the collection on first use and attaches it to the element.
    /// </summary>
    public static class Interaction
    {
        private static readonly DependencyProperty ShadowTriggersProperty =
            DependencyProperty.RegisterAttached("ShadowTriggers", typeof(TriggerCollection), typeof(Interaction),
                new FrameworkPropertyMetadata(null, OnCollectionChanged));

        public static TriggerCollection GetTriggers(DependencyObject obj)
        {
            if (obj.GetValue(ShadowTriggersProperty) is not TriggerCollection triggers)
            {
                triggers = new TriggerCollection();
                obj.SetValue(ShadowTriggersProperty, triggers);
            }

            return triggers;
        }

        private static void OnCollectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (e.OldValue as IAttachedObject)?.Detach();
            (e.NewValue as IAttachedObject)?.Attach(d);
        }
    }
}
