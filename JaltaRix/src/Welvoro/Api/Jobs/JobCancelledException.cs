/*
 * Exception carrying a Progress snapshot, supplied at construction and settable only there.
 */
using System;

namespace JaltaRix.Welvoro.Api.Jobs
{
    public class JobCancelledException : Exception
    {
        public Progress Progress { get; private set; }

        public JobCancelledException(Progress progress)
        {
            Progress = progress;
        }
    }
}
