using System.Runtime.InteropServices;

namespace ZenviVio
{
    /// <summary>
    /// Base of the COM tools: each call clears Result and reports through it.
    /// </summary>
    public class PowerToolsBase
    {
        private readonly ResultHolder _result = new ResultHolder();

        public ResultHolder Result => _result;
    }
}
