using System.Collections;
using System.Runtime.InteropServices;

namespace ZenviVio.Bindings.BindingObject
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("6AADF97A-EBDA-4933-97BC-73CCD497E55D")]
    [ComSourceInterfaces(typeof (IUpdatedDataRowCollection))]
    public class UpdatedDataRowCollection : ArrayList, IUpdatedDataRowCollection
    {
        [ComVisible(false)]
        public override int GetHashCode()
        {
            // Hashes ToString, which returns the type name, so all instances share one hash while
            // Equals stays reference-based.
            return ToString().GetHashCode();
        }

        [ComVisible(false)]
        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        [ComVisible(false)]
        public override string ToString()
        {
            return base.ToString();
        }

        public UpdatedDataRowCollection()
        {
        }
    }
}
