using System.Threading;

namespace TelberaProcess
{
    /// <summary>
    /// Marks the Office process in which the suite runs, so that other Office programs see it as already started:
    /// a named mutex "Telbera_&lt;process id&gt;" held from the first ribbon request until the host shuts down.
    /// </summary>
    public static class Program
    {
        private static Mutex _marker;

        public static void Start(int processId)
        {
            if (_marker == null)
                _marker = new Mutex(false, "Telbera_" + processId);
        }

        public static void Stop()
        {
            _marker?.Dispose();
            _marker = null;
        }
    }
}
