/*
 * Routes the eight delegate properties of Job through overridable hooks. Each property is sealed
 * here, and its getter and setter only call a protected virtual Get_ or Set_ method, which by
 * default reads or writes the same property on the Job base. A subclass changes how a callback is
 * stored or converted by overriding the hook pair rather than the property. A Set_ override that
 * does not call base leaves the Job base value as it was.
 */
namespace JaltaRix.Welvoro.Api
{
    using System;
    using Helpers.Assertions;
    using Jobs;

    public class SendJob_Aux : Job
    {
        /// <summary>
        /// Sealed, so every read and write of CoreInit goes through the hook pair below, including
        /// reads made by Job through virtual dispatch.
        /// </summary>
        public sealed override Func<int, Progress> CoreInit
        {
            get { return Get_CoreInit(); }
            set { Set_CoreInit(value); }
        }

        protected virtual Func<int, Progress> Get_CoreInit()
        {
            // Default hook: returns whatever the Job base holds. An override may return a
            // converted delegate instead.
            return base.CoreInit;
        }

        protected virtual void Set_CoreInit(Func<int, Progress> value)
        {
            // Default hook: stores the value unchanged on the Job base.
            base.CoreInit = value;
        }

        public sealed override Func<Progress, Progress> CoreComplete
        {
            get { return Get_CoreComplete(); }
            set { Set_CoreComplete(value); }
        }

        protected virtual Func<Progress, Progress> Get_CoreComplete()
        {
            return base.CoreComplete;
        }

        protected virtual void Set_CoreComplete(Func<Progress, Progress> value)
        {
            base.CoreComplete = value;
        }

        public sealed override Func<Exception, Progress, Progress> CoreFail
        {
            get { return Get_CoreFail(); }
            set { Set_CoreFail(value); }
        }

        protected virtual Func<Exception, Progress, Progress> Get_CoreFail()
        {
            return base.CoreFail;
        }

        protected virtual void Set_CoreFail(Func<Exception, Progress, Progress> value)
        {
            base.CoreFail = value;
        }

        public sealed override Func<Progress, Progress> CoreFinalize
        {
            get { return Get_CoreFinalize(); }
            set { Set_CoreFinalize(value); }
        }

        protected virtual Func<Progress, Progress> Get_CoreFinalize()
        {
            return base.CoreFinalize;
        }

        protected virtual void Set_CoreFinalize(Func<Progress, Progress> value)
        {
            base.CoreFinalize = value;
        }

        public sealed override Func<Progress, Progress> JobInit
        {
            get { return Get_JobInit(); }
            set { Set_JobInit(value); }
        }

        protected virtual Func<Progress, Progress> Get_JobInit()
        {
            return base.JobInit;
        }

        protected virtual void Set_JobInit(Func<Progress, Progress> value)
        {
            base.JobInit = value;
        }

        /// <summary>
        /// Same hook pattern for the per-iteration callback, whose int argument travels alongside
        /// the progress.
        /// </summary>
        public sealed override Func<int, Progress, Progress> JobIterate
        {
            get { return Get_JobIterate(); }
            set { Set_JobIterate(value); }
        }

        protected virtual Func<int, Progress, Progress> Get_JobIterate()
        {
            return base.JobIterate;
        }

        protected virtual void Set_JobIterate(Func<int, Progress, Progress> value)
        {
            base.JobIterate = value;
        }

        public sealed override Func<Progress, Progress> JobComplete
        {
            get { return Get_JobComplete(); }
            set { Set_JobComplete(value); }
        }

        protected virtual Func<Progress, Progress> Get_JobComplete()
        {
            return base.JobComplete;
        }

        protected virtual void Set_JobComplete(Func<Progress, Progress> value)
        {
            base.JobComplete = value;
        }

        public sealed override Func<Exception, Progress, Progress> JobFail
        {
            get { return Get_JobFail(); }
            set { Set_JobFail(value); }
        }

        protected virtual Func<Exception, Progress, Progress> Get_JobFail()
        {
            return base.JobFail;
        }

        protected virtual void Set_JobFail(Func<Exception, Progress, Progress> value)
        {
            base.JobFail = value;
        }

        /// <summary>
        /// Last of the eight routed properties. Its setter reaches the Job base only if
        /// Set_JobFinalize, or an override of it, calls base.
        /// </summary>
        public sealed override Func<Progress, Progress> JobFinalize
        {
            get { return Get_JobFinalize(); }
            set { Set_JobFinalize(value); }
        }

        protected virtual Func<Progress, Progress> Get_JobFinalize()
        {
            return base.JobFinalize;
        }

        protected virtual void Set_JobFinalize(Func<Progress, Progress> value)
        {
            base.JobFinalize = value;
        }
    }
}
