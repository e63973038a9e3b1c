using System;
using WelralinFndWPF.Messanger;

namespace Dorvalin.DocMan.GUI.SendCheckinWPF
{
    /// <summary>The send-and-check-in window's model: the messenger it talks on and how it closes its window.</summary>
    public class SendCheckInViewModel
    {
        private readonly Messenger _messageService;

        public SendCheckInViewModel(Messenger messageService)
        {
            _messageService = messageService;
        }

        public Action CloseAction { get; set; }
    }
}
