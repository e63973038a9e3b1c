using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;
using JaltaRix;
using JaltaRix.ApplicationAPI;
using Welralin.Fnd.Base;
using Jalveza.TemplateBuilder.GUI.AutomationAssistant.Model;

namespace Jalveza.TemplateBuilder.GUI.AutomationAssistant.Behaviours
{
    /// <summary>
    /// Starts a drag when the left button is pressed on an element and the pointer then leaves it
    /// while still pressed.
    /// </summary>
    public class TreeItemDragBehaviour : Behavior<FrameworkElement>
    {
       private readonly IApplicationApi _applicationApi = Globals.Instance.ApplicationApi;

        


        /// <summary>
        /// Set on button down and cleared on button up or after any leave, so a drag needs a new
        /// press each time.
        /// </summary>
        private bool isMouseClicked = false;

         protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.MouseLeftButtonDown += AssociatedObjectOnMouseLeftButtonDown;
            AssociatedObject.MouseLeftButtonUp += AssociatedObjectOnMouseLeftButtonUp;
            AssociatedObject.MouseLeave += AssociatedObjectOnMouseLeave;
        }

        private void AssociatedObjectOnMouseLeave(object sender, MouseEventArgs mouseEventArgs)
        {
            var tvi = AssociatedObject.DataContext as IDragable;
            try
            {
                // Only data contexts that implement IDragable and have IsDragable set can start a
                // drag.
                if (tvi == null || !tvi.IsDragable)
                {
                    return;
                }
                if (isMouseClicked)
                {
                    // IsDragging is true only while DoDragDrop blocks, and the finally block
                    // always resets it, even on failure.
                    tvi.IsDragging = true;
                    tvi.PreDrag();
                    if (this._applicationApi is PowerPointApi)
                    {
                        //We have to use a workaround to get a working dragdrop in PowerPoint when we are editing templates:
                        DragDrop.DoDragDrop((DependencyObject)mouseEventArgs.Source, sender /*object data*/, DragDropEffects.Move); //This works!!! But it breaks the binding, so we can't use it in Word/Excel where we have the field's name in the expander header and we need its value in the textbox. 
                    }
                    else //Word, Excel shapes
                    {
                        // An empty string is passed as the payload.
                        DragDrop.DoDragDrop(AssociatedObject, String.Empty, DragDropEffects.Move); //This is the original solution; it works only for Word, Excel, and shapes in PowerPoint.
                    }

                    // Runs only if DoDragDrop returns without throwing.
                    tvi.PostDrag();
                }
            }
            catch (Exception ex)
            {
                // Drag failures are logged and swallowed so the pane keeps working.
                WelralinDebug.Instance.WriteLine("Drag-drop property exception: " + ex);
            }
            finally
            {
                isMouseClicked = false;

                if (tvi != null)
                    tvi.IsDragging = false;
            }
        }

        private void AssociatedObjectOnMouseLeftButtonUp(object sender, MouseButtonEventArgs mouseButtonEventArgs)
        {
            isMouseClicked = false;
        }

        private void AssociatedObjectOnMouseLeftButtonDown(object sender, MouseButtonEventArgs mouseButtonEventArgs)
        {
            isMouseClicked = true;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.MouseLeftButtonDown -= AssociatedObjectOnMouseLeftButtonDown;
            AssociatedObject.MouseLeftButtonUp -= AssociatedObjectOnMouseLeftButtonUp;
            AssociatedObject.MouseLeave -= AssociatedObjectOnMouseLeave;
        }
    }
}
