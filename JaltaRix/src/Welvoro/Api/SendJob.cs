/*
 * Gives the send job hooks typed over SendProgress while the base type works with plain Progress
 * delegates. For every hook, the typed property is the storage. The overridden Get_ method wraps
 * it into a Progress-typed delegate that casts its incoming Progress to SendProgress. The Set_
 * method wraps a Progress-typed delegate into a typed one that casts its result. A null delegate
 * maps to null in both directions. The constructor installs defaults: a CoreInit that creates a
 * fresh SendProgress from the total, pass-through Core* hooks, and a JobFail that turns the
 * snapshot into a failed one.
 */
using System;

using JaltaRix.Welvoro.Api.Jobs;
using JaltaRix.Helpers.Assertions;

namespace JaltaRix.Welvoro.Api
{
    internal class SendJob : SendJob_Aux
    {
        /// <summary>
        /// Receives the total count and returns the first SendProgress of a run.
        /// </summary>
        public virtual Func<int, SendProgress> CoreInit { get; set; }

        protected override Func<int, Progress> Get_CoreInit()
        {
            // The wrapper reads the CoreInit property each time it runs instead of capturing the
            // current delegate. A later reassignment therefore changes what an earlier returned
            // wrapper calls, and setting the property to null afterwards makes that wrapper throw
            // NullReferenceException. The same holds for every Get_ method below.
            return CoreInit == null ? null : new Func<int, Progress>(total => CoreInit.Invoke(total));
        }

        protected override void Set_CoreInit(Func<int, Progress> value)
        {
            // Here the captured delegate is the value passed in, fixed at set time; its Progress
            // result goes through AssertCast<SendProgress> to fit the typed signature.
            CoreInit = value == null ? null : new Func<int, SendProgress>(total => value.Invoke(total).AssertCast<SendProgress>());
        }

        public virtual Func<SendProgress, SendProgress> CoreComplete { get; set; }

        protected override Func<Progress, Progress> Get_CoreComplete()
        {
            // Only the argument needs converting: a Progress from base-typed callers is cast to
            // SendProgress before the typed hook sees it, and the SendProgress it returns already
            // is a Progress.
            return CoreComplete == null ? null : new Func<Progress, Progress>(p => CoreComplete.Invoke(p.AssertCast<SendProgress>()));
        }

        protected override void Set_CoreComplete(Func<Progress, Progress> value)
        {
            // Setting through a Set_ method and reading back through the matching Get_ does not
            // return the original delegate but one wrapped twice, casting both input and output.
            CoreComplete = value == null ? null : new Func<SendProgress, SendProgress>(p => value.Invoke(p).AssertCast<SendProgress>());
        }

        public virtual Func<Exception, SendProgress, SendProgress> CoreFail { get; set; }

        protected override Func<Exception, Progress, Progress> Get_CoreFail()
        {
            return CoreFail == null ? null : new Func<Exception, Progress, Progress>((e, p) => CoreFail.Invoke(e, p.AssertCast<SendProgress>()));
        }

        protected override void Set_CoreFail(Func<Exception, Progress, Progress> value)
        {
            CoreFail = value == null ? null : new Func<Exception, SendProgress, SendProgress>((e, p) => value.Invoke(e, p).AssertCast<SendProgress>());
        }

        public virtual Func<SendProgress, SendProgress> CoreFinalize { get; set; }

        protected override Func<Progress, Progress> Get_CoreFinalize()
        {
            return CoreFinalize == null ? null : new Func<Progress, Progress>(p => CoreFinalize.Invoke(p.AssertCast<SendProgress>()));
        }

        protected override void Set_CoreFinalize(Func<Progress, Progress> value)
        {
            CoreFinalize = value == null ? null : new Func<SendProgress, SendProgress>(p => value.Invoke(p).AssertCast<SendProgress>());
        }

        public virtual Func<SendProgress, SendProgress> JobInit { get; set; }

        protected override Func<Progress, Progress> Get_JobInit()
        {
            return JobInit == null ? null : new Func<Progress, Progress>(p => JobInit.Invoke(p.AssertCast<SendProgress>()));
        }

        protected override void Set_JobInit(Func<Progress, Progress> value)
        {
            JobInit = value == null ? null : new Func<SendProgress, SendProgress>(p => value.Invoke(p).AssertCast<SendProgress>());
        }

        public virtual Func<int, SendProgress, SendProgress> JobIterate { get; set; }

        protected override Func<int, Progress, Progress> Get_JobIterate()
        {
            return JobIterate == null ? null : new Func<int, Progress, Progress>((i, p) => JobIterate.Invoke(i, p.AssertCast<SendProgress>()));
        }

        protected override void Set_JobIterate(Func<int, Progress, Progress> value)
        {
            JobIterate = value == null ? null : new Func<int, SendProgress, SendProgress>((i, p) => value.Invoke(i, p).AssertCast<SendProgress>());
        }

        public virtual Func<SendProgress, SendProgress> JobComplete { get; set; }

        protected override Func<Progress, Progress> Get_JobComplete()
        {
            return JobComplete == null ? null : new Func<Progress, Progress>(p => JobComplete.Invoke(p.AssertCast<SendProgress>()));
        }

        protected override void Set_JobComplete(Func<Progress, Progress> value)
        {
            JobComplete = value == null ? null : new Func<SendProgress, SendProgress>(p => value.Invoke(p).AssertCast<SendProgress>());
        }

        public virtual Func<Exception, SendProgress, SendProgress> JobFail { get; set; }

        protected override Func<Exception, Progress, Progress> Get_JobFail()
        {
            return JobFail == null ? null : new Func<Exception, Progress, Progress>((e, p) => JobFail.Invoke(e, p.AssertCast<SendProgress>()));
        }

        protected override void Set_JobFail(Func<Exception, Progress, Progress> value)
        {
            JobFail = value == null ? null : new Func<Exception, SendProgress, SendProgress>((e, p) => value.Invoke(e, p).AssertCast<SendProgress>());
        }

        /// <summary>
        /// Declared with new, so it hides an inherited member named JobFinalize; code that holds
        /// the object as its base type reaches that member, not this property.
        /// </summary>
        public virtual new Func<SendProgress, SendProgress> JobFinalize { get; set; }

        protected override Func<Progress, Progress> Get_JobFinalize()
        {
            return JobFinalize == null ? null : new Func<Progress, Progress>(p => JobFinalize.Invoke(p.AssertCast<SendProgress>()));
        }

        protected override void Set_JobFinalize(Func<Progress, Progress> value)
        {
            JobFinalize = value == null ? null : new Func<SendProgress, SendProgress>(p => value.Invoke(p).AssertCast<SendProgress>());
        }

        public SendJob()
        {
            // The default start snapshot has zero counters, no Previous and the given Total.
            CoreInit = total => new SendProgress(total);
            CoreComplete = p => p;
            CoreFail = (ex, p) => p;
            CoreFinalize = p => p;
            // A job-level failure is recorded through SendProgress.Fail, which stores the
            // exception and sets the Failed status. This constructor leaves JobInit, JobIterate,
            // JobComplete and JobFinalize unassigned.
            JobFail = (ex, p) => p.Fail(ex);
        }
    }
}
