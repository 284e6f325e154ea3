// Stand-in for System.Windows.Interactivity (not served by a reachable registry): written from
// what HomeBox2Client calls, not from the original library.
using System.Collections.ObjectModel;

namespace System.Windows.Interactivity
{
    /// <summary>
    /// Each object's own behaviors and triggers, made on first use.
    /// </summary>
    public static class Interaction
    {
        private static readonly DependencyProperty BehaviorsProperty = DependencyProperty.RegisterAttached(
            "ShadowBehaviors", typeof(AttachableCollection<Behavior>), typeof(Interaction));

        private static readonly DependencyProperty TriggersProperty = DependencyProperty.RegisterAttached(
            "ShadowTriggers", typeof(AttachableCollection<TriggerBase>), typeof(Interaction));

        public static AttachableCollection<Behavior> GetBehaviors(DependencyObject obj)
        {
            return getOrCreate<Behavior>(obj, BehaviorsProperty);
        }

        public static AttachableCollection<TriggerBase> GetTriggers(DependencyObject obj)
        {
            return getOrCreate<TriggerBase>(obj, TriggersProperty);
        }

        private static AttachableCollection<T> getOrCreate<T>(DependencyObject obj, DependencyProperty property)
            where T : AttachedObject
        {
            var collection = (AttachableCollection<T>)obj.GetValue(property);
            if (collection == null)
            {
                collection = new AttachableCollection<T>(obj);
                obj.SetValue(property, collection);
            }
            return collection;
        }
    }

    /// <summary>
    /// A collection owned by one object: each item added is attached to that object.
    /// </summary>
    public class AttachableCollection<T> : Collection<T> where T : AttachedObject
    {
        private readonly DependencyObject owner;

        internal AttachableCollection(DependencyObject owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            item.Attach(owner);
        }
    }

    /// <summary>
    /// Something that is attached to one object.
    /// </summary>
    public abstract class AttachedObject : DependencyObject
    {
        public DependencyObject AssociatedObject { get; private set; }

        public void Attach(DependencyObject obj)
        {
            AssociatedObject = obj;
            OnAttached();
        }

        protected virtual void OnAttached()
        {
        }
    }

    /// <summary>
    /// Adds a piece of behavior to the object it is attached to.
    /// </summary>
    public abstract class Behavior : AttachedObject
    {
    }

    /// <summary>
    /// Reacts to something that happens on the object it is attached to.
    /// </summary>
    public abstract class TriggerBase : AttachedObject
    {
    }
}
