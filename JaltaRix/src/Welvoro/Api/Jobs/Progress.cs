/*
 * Abstract base for progress snapshots that stamp their local creation time and can link back to
 * an earlier snapshot.
 */
using System;

using JaltaRix.Helpers.Assertions;

namespace JaltaRix.Welvoro.Api.Jobs
{
    public abstract class Progress
    {
        public Progress Previous { get; protected set; }
        public DateTime Timestamp { get; protected set; }

        protected Progress()
        {
            Timestamp = DateTime.Now;
        }

        protected Progress(Progress previous)
            : this()
        {
            // Previous is set only on this path, after this() has stamped Timestamp; the
            // parameterless path leaves it null, marking the start of a chain.
            Previous = previous.AssertNotNull();
        }
    }
}
