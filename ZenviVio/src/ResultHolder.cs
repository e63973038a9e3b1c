using System.Runtime.InteropServices;
using Welralin.Fnd.Base;

namespace ZenviVio
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("D5F9E8B0-8CBA-4c92-A090-3B13273910D9")]
    [ComSourceInterfaces(typeof(IResultHolder))]
    public class ResultHolder : IResultHolder, IComInterface
    {
        /// <summary>
        /// Puts the holder back in its initial state, false and empty, so one instance can be
        /// reused across calls.
        /// </summary>
        public void Clear()
        {
            _success = false;
            _message = string.Empty;
        }

        private bool _success;
        private string _message = string.Empty;

        public bool Success
        {
            get => _success;
            set => _success = value;
        }

        public string Message
        {
            // The setter accepts null, so Message can become null even though it starts empty.
            get => _message;
            set => _message = value;
        }
    }
}
