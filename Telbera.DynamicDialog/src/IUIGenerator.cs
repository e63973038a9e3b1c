/*
 * Builds a UI of type T from a DynamicDialog; the two optional lists name groups and controls to
 * exclude.
 */
using System.Collections.Generic;
using Telbera.DynamicDialog.Models;
namespace Telbera.DynamicDialog
{
    public interface IUIGenerator<T>
    {
        T Generate(Models.DynamicDialog dynamicDialog, IList<int> excludeGroupsList = null, IList<string> excludeControlsList = null);
    }
}
