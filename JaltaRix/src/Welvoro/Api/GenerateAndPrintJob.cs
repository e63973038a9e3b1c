/*
 * Specializes the generic job's eight lifecycle delegate slots so that callers set and read them
 * typed to GenerateAndPrintProgress instead of the base Progress. Each slot is a hiding property
 * with the same name. The overridden Get_/Set_ hooks inherited from GenerateAndPrintJobAux
 * translate between the two views. Reading through a Job reference wraps the typed delegate in a
 * Progress-typed lambda. Writing through one wraps the incoming delegate so its result comes back
 * as GenerateAndPrintProgress. Both views therefore share one storage: the typed properties
 * declared here.
 */
namespace JaltaRix.Welvoro.Api {
    using System;
    using JaltaRix.Welvoro.Api.Jobs;
    using JaltaRix.Helpers.Assertions;
    using Progress = JaltaRix.Welvoro.Api.Jobs.Progress;

    public class GenerateAndPrintJob : GenerateAndPrintJobAux {
        /// <summary>
        /// The defaults here go to the typed properties. CoreInit builds a fresh progress holding
        /// the total, and the three other Core hooks return their input unchanged. JobFail turns
        /// the progress into a failed one carrying the exception. JobInit, JobIterate, JobComplete
        /// and JobFinalize start out null.
        /// </summary>
        public GenerateAndPrintJob() {
            this.CoreInit = (total) => new GenerateAndPrintProgress(total);
            this.CoreComplete = (p) => p;
            this.CoreFail = (ex, p) => p;
            this.CoreFinalize = (p) => p;
            this.JobFail = (ex, p) => p.Fail(ex);
        }

        /// <summary>
        /// This hides the inherited Progress-typed CoreInit. Code holding a GenerateAndPrintJob
        /// reference sees this property, while code holding a Job or GenerateAndPrintJobAux
        /// reference reaches it through Get_CoreInit and Set_CoreInit below.
        /// </summary>
        public virtual new Func<int, GenerateAndPrintProgress> CoreInit { get; set; }

        /// <summary>
        /// The returned lambda looks up CoreInit each time it runs, not when it was fetched, so a
        /// later assignment changes what an earlier fetched delegate calls. A new wrapper is built
        /// on every read, and null is returned as null rather than wrapped.
        /// </summary>
        protected override Func<int, Progress> Get_CoreInit() {
            if (CoreInit != null)
                return (total) => CoreInit(total);
            else
                return null;
        }

        protected override void Set_CoreInit(Func<int, Progress> value) {
            // Writing through a base reference stores a typed wrapper whose result goes through
            // AssertCast, so the base-typed delegate's output is handed on as a
            // GenerateAndPrintProgress; null clears the slot. A delegate set through the base and
            // read back through the base comes back wrapped twice, not as the same instance.
            CoreInit = value == null ? null : new Func<int, GenerateAndPrintProgress>((total) => AssertionHelper.AssertCast<GenerateAndPrintProgress>(value(total)));
        }

        public virtual new Func<GenerateAndPrintProgress, GenerateAndPrintProgress> CoreComplete { get; set; }

        protected override Func<Progress, Progress> Get_CoreComplete() {
            // This follows the same pattern as CoreInit, except that the incoming Progress
            // argument is also passed through AssertCast before the typed delegate sees it.
            if (CoreComplete != null)
                return (p) => CoreComplete(AssertionHelper.AssertCast<GenerateAndPrintProgress>(p));
            else
                return null;
        }

        protected override void Set_CoreComplete(Func<Progress, Progress> value) {
            CoreComplete = value == null ? null : new Func<GenerateAndPrintProgress, GenerateAndPrintProgress>((p) => AssertionHelper.AssertCast<GenerateAndPrintProgress>(value(p)));
        }

        public virtual new Func<Exception, GenerateAndPrintProgress, GenerateAndPrintProgress> CoreFail { get; set; }

        protected override Func<Exception, Progress, Progress> Get_CoreFail() {
            if (CoreFail != null)
                return (e, p) => CoreFail(e, AssertionHelper.AssertCast<GenerateAndPrintProgress>(p));
            else
                return null;
        }

        protected override void Set_CoreFail(Func<Exception, Progress, Progress> value) {
            CoreFail = value == null ? null : new Func<Exception, GenerateAndPrintProgress, GenerateAndPrintProgress>((e, p) => AssertionHelper.AssertCast<GenerateAndPrintProgress>(value(e, p)));
        }

        public virtual new Func<GenerateAndPrintProgress, GenerateAndPrintProgress> CoreFinalize { get; set; }

        protected override Func<Progress, Progress> Get_CoreFinalize() {
            if (CoreFinalize != null)
                return (p) => CoreFinalize(AssertionHelper.AssertCast<GenerateAndPrintProgress>(p));
            else
                return null;
        }

        protected override void Set_CoreFinalize(Func<Progress, Progress> value) {
            CoreFinalize = value == null ? null : new Func<GenerateAndPrintProgress, GenerateAndPrintProgress>((p) => AssertionHelper.AssertCast<GenerateAndPrintProgress>(value(p)));
        }

        public virtual new Func<GenerateAndPrintProgress, GenerateAndPrintProgress> JobInit { get; set; }

        protected override Func<Progress, Progress> Get_JobInit() {
            if (JobInit != null)
                return (p) => JobInit(AssertionHelper.AssertCast<GenerateAndPrintProgress>(p));
            else
                return null;
        }

        protected override void Set_JobInit(Func<Progress, Progress> value) {
            JobInit = value == null ? null : new Func<GenerateAndPrintProgress, GenerateAndPrintProgress>((p) => AssertionHelper.AssertCast<GenerateAndPrintProgress>(value(p)));
        }

        public virtual new Func<int, GenerateAndPrintProgress, GenerateAndPrintProgress> JobIterate { get; set; }

        /// <summary>
        /// JobIterate carries its int argument through both wrappers untouched; only the progress
        /// argument and the result are converted.
        /// </summary>
        protected override Func<int, Progress, Progress> Get_JobIterate() {
            if (JobIterate != null)
                return (i, p) => JobIterate(i, AssertionHelper.AssertCast<GenerateAndPrintProgress>(p));
            else
                return null;
        }

        protected override void Set_JobIterate(Func<int, Progress, Progress> value) {
            JobIterate = value == null ? null : new Func<int, GenerateAndPrintProgress, GenerateAndPrintProgress>((i, p) => AssertionHelper.AssertCast<GenerateAndPrintProgress>(value(i, p)));
        }

        public virtual new Func<GenerateAndPrintProgress, GenerateAndPrintProgress> JobComplete { get; set; }

        protected override Func<Progress, Progress> Get_JobComplete() {
            if (JobComplete != null)
                return (p) => JobComplete(AssertionHelper.AssertCast<GenerateAndPrintProgress>(p));
            else
                return null;
        }

        protected override void Set_JobComplete(Func<Progress, Progress> value) {
            JobComplete = value == null ? null : new Func<GenerateAndPrintProgress, GenerateAndPrintProgress>((p) => AssertionHelper.AssertCast<GenerateAndPrintProgress>(value(p)));
        }

        public virtual new Func<Exception, GenerateAndPrintProgress, GenerateAndPrintProgress> JobFail { get; set; }

        protected override Func<Exception, Progress, Progress> Get_JobFail() {
            if (JobFail != null)
                return (e, p) => JobFail(e, AssertionHelper.AssertCast<GenerateAndPrintProgress>(p));
            else
                return null;
        }

        protected override void Set_JobFail(Func<Exception, Progress, Progress> value) {
            JobFail = value == null ? null : new Func<Exception, GenerateAndPrintProgress, GenerateAndPrintProgress>((e, p) => AssertionHelper.AssertCast<GenerateAndPrintProgress>(value(e, p)));
        }

        public virtual new Func<GenerateAndPrintProgress, GenerateAndPrintProgress> JobFinalize { get; set; }

        protected override Func<Progress, Progress> Get_JobFinalize() {
            if (JobFinalize != null)
                return (p) => JobFinalize(AssertionHelper.AssertCast<GenerateAndPrintProgress>(p));
            else
                return null;
        }

        protected override void Set_JobFinalize(Func<Progress, Progress> value) {
            JobFinalize = value == null ? null : new Func<GenerateAndPrintProgress, GenerateAndPrintProgress>((p) => AssertionHelper.AssertCast<GenerateAndPrintProgress>(value(p)));
        }
    }
}
