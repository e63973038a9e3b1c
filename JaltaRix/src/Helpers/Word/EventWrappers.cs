/*
 * Returns the handler unchanged, so a lambda or method group can be typed as Word's
 * selection-change delegate.
 */
using System.Runtime.CompilerServices;

using Microsoft.Office.Interop.Word;

namespace JaltaRix.Helpers.Word
{
	public static class EventWrappers
	{
		public static ApplicationEvents4_WindowSelectionChangeEventHandler WindowSelectionChange(ApplicationEvents4_WindowSelectionChangeEventHandler handler) => handler;
	}
}
