// Stand-in of the XAML behaviors library (Microsoft.Xaml.Behaviors.Wpf is not served here).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>
    /// A collection of triggers or actions that is attached to one element: the items
    /// are attached to it, items added later are attached when they are added, and removed items
    /// are detached. Being a Freezable held by the element (or by a trigger), the collection and
    /// its items take the element as inheritance context, so their bindings see its DataContext.
    /// </summary>
    public abstract class AttachableCollection<T> : FreezableCollection<T>, IAttachedObject
        where T : DependencyObject, IAttachedObject
    {
        private List<T> attached = new();

        protected AttachableCollection()
        {
            ((INotifyCollectionChanged)this).CollectionChanged += OnCollectionChanged;
        }

        public DependencyObject? AssociatedObject { get; private set; }

        public void Attach(DependencyObject dependencyObject)
        {
            if (ReferenceEquals(dependencyObject, AssociatedObject))
            {
                return;
            }

            if (AssociatedObject is not null)
            {
                throw new InvalidOperationException("The collection is already attached to another element.");
            }

            AssociatedObject = dependencyObject;
            Synchronize();
        }

        public void Detach()
        {
            foreach (T item in attached)
            {
                item.Detach();
            }

            attached = new();
            AssociatedObject = null;
        }

        private void OnCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            if (AssociatedObject is not null)
            {
                Synchronize();
            }
        }

        /// <summary>
        /// Detaches the items no longer in the collection and attaches the new ones.
        /// </summary>
        private void Synchronize()
        {
            List<T> current = this.ToList();
            foreach (T item in attached.Where(i => !current.Contains(i)))
            {
                item.Detach();
            }

            foreach (T item in current.Where(i => !attached.Contains(i)))
            {
                item.Attach(AssociatedObject!);
            }

            attached = current;
        }

        protected override Freezable CreateInstanceCore() => (Freezable)Activator.CreateInstance(GetType())!;
    }

    /// <summary>The triggers of an element (Interaction.Triggers).</summary>
    public sealed class TriggerCollection : AttachableCollection<TriggerBase>
    {
    }

    /// <summary>The actions of a trigger (TriggerBase.Actions).</summary>
    public sealed class TriggerActionCollection : AttachableCollection<TriggerAction>
    {
    }
}
