using System;
using JaltaRix;

namespace WelveVia.Library
{
    public class DataAccessSingelton
    {
        ///Using .net 4  Lazy type to implement singleton pattern
        private DataAccessSingelton() { }
        /// <summary>
        /// Lazy defaults to thread-safe creation, so concurrent first calls still build exactly one
        /// DataAccess; a constructor exception is cached and rethrown.
        /// </summary>
        private static readonly Lazy<DataAccess> InstanceLazy = new Lazy<DataAccess>(() =>
         {
             return new DataAccess();
         });
        /// <summary>
        /// instance of dataaccess object.
        /// </summary>
        public static DataAccess Instance
        {
            get { return InstanceLazy.Value; }
        }
    }
}
