/*
 * A COM-visible holder of five settable strings, reached through its dual class interface and
 * IApplicProperties.
 */
using System.Runtime.InteropServices;

namespace ZenviVio.Dictionary
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("2F7A9D35-6B1C-4E8A-B4D2-7C3E5F9A1B06")]
    [ComSourceInterfaces(typeof(IApplicProperties))]
    public class ApplicProperties : IApplicProperties, IComInterface
    {
        public string SheetName { get; set; }
        public string ExcelTable { get; set; }
        public string ApplicName { get; set; }
        public string ApplicVersion { get; set; }
        public string StatusTextPosition { get; set; }
    }
}
