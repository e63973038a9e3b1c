/*
 * Empty message whose type alone signals receivers; it carries no data.
 */
namespace Dorvalin.DocMan.GUI.DocManTaskPane.Messages
{
    public class SaveContextMessage
    {
        public SaveContextMessage()
        {
        }
    }
}
