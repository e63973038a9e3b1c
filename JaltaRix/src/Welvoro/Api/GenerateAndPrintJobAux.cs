/*
 * Seals each of the eight delegate-valued lifecycle properties inherited from Job and routes their
 * getters and setters through protected virtual Get_/Set_ methods. By default those methods just
 * read and write the Job property. A subclass can then override the hooks to keep the delegates
 * elsewhere and still declare a same-named property with a narrower type. C# would not allow that
 * in the class holding the override itself, since one class cannot declare two members with the
 * same name.
 */
namespace JaltaRix.Welvoro.Api {
    using System;
    using JaltaRix.Welvoro.Api.Jobs;

    public class GenerateAndPrintJobAux : Job {
        /// <summary>
        /// The accessor is sealed so that no subclass replaces it; changes in behaviour go through
        /// Get_CoreInit and Set_CoreInit instead.
        /// </summary>
        public sealed override Func<int, Progress> CoreInit {
            get { return this.Get_CoreInit(); }
            set { this.Set_CoreInit(value); }
        }

        /// <summary>
        /// The default reads the value kept by Job. An override that stores the delegate elsewhere
        /// must also override the matching Set_, or reads and writes would see different values.
        /// </summary>
        protected virtual Func<int, Progress> Get_CoreInit() {
            return base.CoreInit;
        }

        protected virtual void Set_CoreInit(Func<int, Progress> value) {
            base.CoreInit = value;
        }

        public sealed override Func<Progress, Progress> CoreComplete {
            get { return this.Get_CoreComplete(); }
            set { this.Set_CoreComplete(value); }
        }

        protected virtual Func<Progress, Progress> Get_CoreComplete() {
            return base.CoreComplete;
        }

        protected virtual void Set_CoreComplete(Func<Progress, Progress> value) {
            base.CoreComplete = value;
        }

        public sealed override Func<Exception, Progress, Progress> CoreFail {
            get { return this.Get_CoreFail(); }
            set { this.Set_CoreFail(value); }
        }

        protected virtual Func<Exception, Progress, Progress> Get_CoreFail() {
            return base.CoreFail;
        }

        protected virtual void Set_CoreFail(Func<Exception, Progress, Progress> value) {
            base.CoreFail = value;
        }

        public sealed override Func<Progress, Progress> CoreFinalize {
            get { return this.Get_CoreFinalize(); }
            set { this.Set_CoreFinalize(value); }
        }

        protected virtual Func<Progress, Progress> Get_CoreFinalize() {
            return base.CoreFinalize;
        }

        protected virtual void Set_CoreFinalize(Func<Progress, Progress> value) {
            base.CoreFinalize = value;
        }

        /// <summary>
        /// JobInit and the properties after it follow the same get/set routing as the Core
        /// properties above.
        /// </summary>
        public sealed override Func<Progress, Progress> JobInit {
            get { return this.Get_JobInit(); }
            set { this.Set_JobInit(value); }
        }

        protected virtual Func<Progress, Progress> Get_JobInit() {
            return base.JobInit;
        }

        protected virtual void Set_JobInit(Func<Progress, Progress> value) {
            base.JobInit = value;
        }

        /// <summary>
        /// JobIterate is the only job-level slot whose delegate takes an int in addition to the
        /// progress.
        /// </summary>
        public sealed override Func<int, Progress, Progress> JobIterate {
            get { return this.Get_JobIterate(); }
            set { this.Set_JobIterate(value); }
        }

        protected virtual Func<int, Progress, Progress> Get_JobIterate() {
            return base.JobIterate;
        }

        protected virtual void Set_JobIterate(Func<int, Progress, Progress> value) {
            base.JobIterate = value;
        }

        public sealed override Func<Progress, Progress> JobComplete {
            get { return this.Get_JobComplete(); }
            set { this.Set_JobComplete(value); }
        }

        protected virtual Func<Progress, Progress> Get_JobComplete() {
            return base.JobComplete;
        }

        protected virtual void Set_JobComplete(Func<Progress, Progress> value) {
            base.JobComplete = value;
        }

        /// <summary>
        /// JobFail's delegate receives the exception as its first argument, ahead of the progress.
        /// </summary>
        public sealed override Func<Exception, Progress, Progress> JobFail {
            get { return this.Get_JobFail(); }
            set { this.Set_JobFail(value); }
        }

        protected virtual Func<Exception, Progress, Progress> Get_JobFail() {
            return base.JobFail;
        }

        protected virtual void Set_JobFail(Func<Exception, Progress, Progress> value) {
            base.JobFail = value;
        }

        public sealed override Func<Progress, Progress> JobFinalize {
            get { return this.Get_JobFinalize(); }
            set { this.Set_JobFinalize(value); }
        }

        protected virtual Func<Progress, Progress> Get_JobFinalize() {
            return base.JobFinalize;
        }

        protected virtual void Set_JobFinalize(Func<Progress, Progress> value) {
            base.JobFinalize = value;
        }

    }
}
