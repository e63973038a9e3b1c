/*
 * Lets an item permit dragging, flag a drag in progress and hook its start and end.
 */
namespace Jalveza.TemplateBuilder.GUI.AutomationAssistant.Model
{
    public interface IDragable
    {
        bool IsDragable { get; set; }
        bool IsDragging { get; set; }
        void PreDrag();
        void PostDrag();
    }
}
