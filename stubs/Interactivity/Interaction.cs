// Stand-in for System.Windows.Interactivity (the Blend SDK's behaviours, not served by any registry): a behaviour attaches to
// the element whose Interaction.Behaviors list it is added to, and detaches when it is removed.
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace System.Windows.Interactivity
{
    /// <summary>A behaviour of an element: OnAttached when it joins the element, OnDetaching when it leaves.</summary>
    public abstract class Behavior : DependencyObject
    {
        public DependencyObject AssociatedObject { get; private set; }

        internal void Attach(DependencyObject element)
        {
            AssociatedObject = element;
            OnAttached();
        }

        internal void Detach()
        {
            OnDetaching();
            AssociatedObject = null;
        }

        protected virtual void OnAttached() { }

        protected virtual void OnDetaching() { }
    }

    /// <summary>A behaviour for elements of type T.</summary>
    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        public new T AssociatedObject => (T)base.AssociatedObject;
    }

    /// <summary>The behaviours of one element.</summary>
    public class BehaviorCollection : ObservableCollection<Behavior>
    {
        private readonly DependencyObject _owner;

        internal BehaviorCollection(DependencyObject owner) => _owner = owner;

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            foreach (Behavior behavior in e.OldItems ?? new Behavior[0]) behavior.Detach();
            foreach (Behavior behavior in e.NewItems ?? new Behavior[0]) behavior.Attach(_owner);
            base.OnCollectionChanged(e);
        }
    }

    /// <summary>The attached Interaction.Behaviors list that XAML fills.</summary>
    public static class Interaction
    {
        private static readonly DependencyProperty BehaviorsProperty =
            DependencyProperty.RegisterAttached("ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction));

        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            var behaviors = (BehaviorCollection)obj.GetValue(BehaviorsProperty);
            if (behaviors == null) obj.SetValue(BehaviorsProperty, behaviors = new BehaviorCollection(obj));
            return behaviors;
        }
    }
}
