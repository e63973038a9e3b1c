/*
 * Abstract holder of nine replaceable hooks, four Core* and five Job*, each returning a Progress.
 * The constructor gives the five Job* hooks pass-through defaults and leaves the Core* hooks null.
 */
using System;

namespace JaltaRix.Welvoro.Api.Jobs
{
    public abstract class Job
    {
        /// <summary>
        /// CoreInit is the only hook that receives no Progress, just an int, yet must return one.
        /// </summary>
        public virtual Func<int, Progress> CoreInit { get; set; }
        public virtual Func<Progress, Progress> CoreComplete { get; set; }
        public virtual Func<Exception, Progress, Progress> CoreFail { get; set; }
        public virtual Func<Progress, Progress> CoreFinalize { get; set; }

        public virtual Func<Progress, Progress> JobInit { get; set; }
        public virtual Func<int, Progress, Progress> JobIterate { get; set; }
        public virtual Func<Progress, Progress> JobComplete { get; set; }
        public virtual Func<Exception, Progress, Progress> JobFail { get; set; }
        public virtual Func<Progress, Progress> JobFinalize { get; set; }

        protected Job()
        {
            JobInit = p => p;
            JobIterate = (i, p) => p;
            JobComplete = p => p;
            JobFail = (ex, p) => p;
            JobFinalize = p => p;
        }
    }
}
