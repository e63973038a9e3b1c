/*
 * Forwards mouse-wheel input from an element to its visual parent, so an enclosing scroller
 * scrolls instead of the element.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Interactivity;

namespace Jalveza.TemplateBuilder.GUI.AutomationAssistant.Behaviours
{
    public class ParrentScrollViewerBehaviour : Behavior<UIElement>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.PreviewMouseWheel += AssociatedObject_PreviewMouseWheel;
        }

        private void AssociatedObject_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // The preview is marked handled and a fresh MouseWheel event is raised on the parent,
            // or on the element itself when the parent is not a UIElement.
            e.Handled = true;
            var e2 = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
            {
                RoutedEvent = UIElement.MouseWheelEvent
            };
            var target = VisualTreeHelper.GetParent(AssociatedObject) as UIElement ?? AssociatedObject;
            target.RaiseEvent(e2);
        }

        protected override void OnDetaching()
        {
            AssociatedObject.PreviewMouseWheel -= AssociatedObject_PreviewMouseWheel;
            base.OnDetaching();
        }
    }
}
