using System.Linq;
using System.Runtime.InteropServices;
using JaltaRix;

namespace ZenviVio.DocMan
{
    /// <summary>
    /// The ERP presentation objects granted to the logged-on user, as the add-in reads them (Globals.ConfigObjects).
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("C97A187A-9101-4735-B206-217F5C3D9038")]
    [ComSourceInterfaces(typeof(ISecurityPresentationObjects))]
    public sealed class SecurityPresentationObjects : ISecurityPresentationObjects, IComInterface
    {
        public bool Exists(string presentationObject) => PresentationObjects.Contains(presentationObject);

        /// <summary>Empty when not logged on.</summary>
        public string[] PresentationObjects =>
            Globals.Instance.ConfigObjects?.Select(co => co.ConfigItem).ToArray() ?? new string[0];
    }
}
