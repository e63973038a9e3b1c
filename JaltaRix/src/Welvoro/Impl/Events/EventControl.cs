/*
 * Holds a one-way cancellation flag: once Cancel is called, IsCancelled stays true.
 */
using JaltaRix.Welvoro.Api;

namespace JaltaRix.Welvoro.Impl.Events
{
    public class EventControl : JaltaRix.Welvoro.Api.Events.IEventControl
    {
        public bool IsCancelled { get; private set; }

        public void Cancel()
        {
            IsCancelled = true;
        }
    }
}
