/*
 * Gives a print job typed lifecycle callbacks over PrintProgress, with default handlers for some
 * of them. Each of the eight callbacks is stored in a public PrintProgress-typed property. The
 * protected Get_ and Set_ overrides translate between that property and the Progress-typed
 * delegates in the PrintJob_Aux signatures, passing each Progress through
 * AssertCast<PrintProgress>() on the way in or out. A Progress-typed delegate set through these
 * hooks is stored as a typed wrapper, so reading it back yields a new wrapper rather than the
 * delegate that was set. The constructor installs defaults that create, pass through or fail a
 * PrintProgress.
 */
namespace JaltaRix.Welvoro.Api
{
    using System;
    using Helpers.Assertions;
    using Jobs;

    internal class PrintJob : PrintJob_Aux
    {
        /// <summary>
        /// Typed storage for the initializer that turns a total count into the first progress
        /// snapshot; the Get_/Set_ pair below reads and writes it.
        /// </summary>
        public virtual Func<int, PrintProgress> CoreInit { get; set; }

        protected override Func<int, Progress> Get_CoreInit()
        {
            // A null property maps to a null delegate. Otherwise the wrapper reads CoreInit each
            // time it runs, so a later assignment to CoreInit changes what an already returned
            // wrapper calls.
            return CoreInit == null ? (Func<int, Progress>) null : total => CoreInit(total);
        }

        protected override void Set_CoreInit(Func<int, Progress> value)
        {
            // Null stays null. Any other value is wrapped so that its Progress result goes through
            // AssertCast<PrintProgress>() before users of the typed property receive it.
            CoreInit = value == null
                ? (Func<int, PrintProgress>) null
                : total => value(total).AssertCast<PrintProgress>();
        }

        public virtual Func<PrintProgress, PrintProgress> CoreComplete { get; set; }

        protected override Func<Progress, Progress> Get_CoreComplete()
        {
            // The incoming Progress is cast to PrintProgress before the typed callback runs. The
            // result needs no cast because a PrintProgress is already a Progress.
            return CoreComplete == null
                ? (Func<Progress, Progress>) null
                : p => CoreComplete(p.AssertCast<PrintProgress>());
        }

        protected override void Set_CoreComplete(Func<Progress, Progress> value)
        {
            CoreComplete = value == null
                ? (Func<PrintProgress, PrintProgress>) null
                : p => value(p).AssertCast<PrintProgress>();
        }

        public virtual Func<Exception, PrintProgress, PrintProgress> CoreFail { get; set; }

        protected override Func<Exception, Progress, Progress> Get_CoreFail()
        {
            return CoreFail == null
                ? (Func<Exception, Progress, Progress>) null
                : (e, p) => CoreFail(e, p.AssertCast<PrintProgress>());
        }

        protected override void Set_CoreFail(Func<Exception, Progress, Progress> value)
        {
            CoreFail = value == null
                ? (Func<Exception, PrintProgress, PrintProgress>) null
                : (e, p) => value(e, p).AssertCast<PrintProgress>();
        }

        public virtual Func<PrintProgress, PrintProgress> CoreFinalize { get; set; }

        protected override Func<Progress, Progress> Get_CoreFinalize()
        {
            return CoreFinalize == null
                ? (Func<Progress, Progress>) null
                : p => CoreFinalize(p.AssertCast<PrintProgress>());
        }

        protected override void Set_CoreFinalize(Func<Progress, Progress> value)
        {
            CoreFinalize = value == null
                ? (Func<PrintProgress, PrintProgress>) null
                : p => value(p).AssertCast<PrintProgress>();
        }

        public virtual Func<PrintProgress, PrintProgress> JobInit { get; set; }

        protected override Func<Progress, Progress> Get_JobInit()
        {
            return JobInit == null ? (Func<Progress, Progress>) null : p => JobInit(p.AssertCast<PrintProgress>());
        }

        protected override void Set_JobInit(Func<Progress, Progress> value)
        {
            JobInit = value == null
                ? (Func<PrintProgress, PrintProgress>) null
                : p => value(p).AssertCast<PrintProgress>();
        }

        public virtual Func<int, PrintProgress, PrintProgress> JobIterate { get; set; }

        /// <summary>
        /// Same wrapping as the single-argument callbacks; the int argument is passed through
        /// unchanged beside the progress.
        /// </summary>
        protected override Func<int, Progress, Progress> Get_JobIterate()
        {
            return JobIterate == null
                ? (Func<int, Progress, Progress>) null
                : (i, p) => JobIterate(i, p.AssertCast<PrintProgress>());
        }

        protected override void Set_JobIterate(Func<int, Progress, Progress> value)
        {
            JobIterate = value == null
                ? (Func<int, PrintProgress, PrintProgress>) null
                : (i, p) => value(i, p).AssertCast<PrintProgress>();
        }

        public virtual Func<PrintProgress, PrintProgress> JobComplete { get; set; }

        protected override Func<Progress, Progress> Get_JobComplete()
        {
            return JobComplete == null
                ? (Func<Progress, Progress>) null
                : p => JobComplete(p.AssertCast<PrintProgress>());
        }

        protected override void Set_JobComplete(Func<Progress, Progress> value)
        {
            JobComplete = value == null
                ? (Func<PrintProgress, PrintProgress>) null
                : p => value(p).AssertCast<PrintProgress>();
        }

        public virtual Func<Exception, PrintProgress, PrintProgress> JobFail { get; set; }

        protected override Func<Exception, Progress, Progress> Get_JobFail()
        {
            return JobFail == null
                ? (Func<Exception, Progress, Progress>) null
                : (e, p) => JobFail(e, p.AssertCast<PrintProgress>());
        }

        protected override void Set_JobFail(Func<Exception, Progress, Progress> value)
        {
            JobFail = value == null
                ? (Func<Exception, PrintProgress, PrintProgress>) null
                : (e, p) => value(e, p).AssertCast<PrintProgress>();
        }

        public virtual Func<PrintProgress, PrintProgress> JobFinalize { get; set; }

        protected override Func<Progress, Progress> Get_JobFinalize()
        {
            return JobFinalize == null
                ? (Func<Progress, Progress>) null
                : p => JobFinalize(p.AssertCast<PrintProgress>());
        }

        protected override void Set_JobFinalize(Func<Progress, Progress> value)
        {
            JobFinalize = value == null
                ? (Func<PrintProgress, PrintProgress>) null
                : p => value(p).AssertCast<PrintProgress>();
        }

        /// <summary>
        /// Only the four Core callbacks and JobFail get defaults here; JobInit, JobIterate,
        /// JobComplete and JobFinalize stay null until assigned.
        /// </summary>
        public PrintJob()
        {
            // The starting snapshot carries only Total, so all counters begin at zero.
            CoreInit = total => new PrintProgress(total);
            CoreComplete = p => p;
            // The default core failure handler ignores the exception and returns the progress
            // unchanged.
            CoreFail = (ex, p) => p;
            CoreFinalize = p => p;

            // A job-level failure turns the progress into a Failed snapshot that keeps the
            // counters and stores the exception in Error; for example, Processed 4 and Failed 1
            // stay 4 and 1.
            JobFail = (ex, p) => p.Fail(ex);
        }
    }
}
