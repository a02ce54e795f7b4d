// Stand-in of the XAML behaviors library (Microsoft.Xaml.Behaviors.Wpf is not served here).
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>
    /// The attached collections Interaction.Triggers and Interaction.Behaviors. XAML fills them
    /// through the getters, which create the collection on first use and attach it to the element.
    /// </summary>
    public static class Interaction
    {
        private static readonly DependencyProperty ShadowTriggersProperty =
            DependencyProperty.RegisterAttached("ShadowTriggers", typeof(TriggerCollection), typeof(Interaction),
                new FrameworkPropertyMetadata(null, OnCollectionChanged));

        private static readonly DependencyProperty ShadowBehaviorsProperty =
            DependencyProperty.RegisterAttached("ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction),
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

        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            if (obj.GetValue(ShadowBehaviorsProperty) is not BehaviorCollection behaviors)
            {
                behaviors = new BehaviorCollection();
                obj.SetValue(ShadowBehaviorsProperty, behaviors);
            }

            return behaviors;
        }

        private static void OnCollectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (e.OldValue as IAttachedObject)?.Detach();
            (e.NewValue as IAttachedObject)?.Attach(d);
        }
    }
}
