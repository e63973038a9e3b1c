namespace Dorvalin.DocMan.GUI.DocManTaskPane.Messages
{
    /// <summary>
    /// Message to send loading TaskPane data.
    /// Additionally, a <see cref="TaskPaneMode"/> can be specified, that describes the loaded mode.
    /// </summary>
    public class LoadTaskPaneDataMessage
    {
        /// <summary>
        /// The mode that describes the mode of the TaskPane.
        /// </summary>
        public TaskPaneMode Mode { get; set; }

        /// <summary>
        /// Receivers use the mode to decide what TaskPane data to load.
        /// </summary>
        public LoadTaskPaneDataMessage(TaskPaneMode mode)
        {
            Mode = mode;
        }
    }
}
