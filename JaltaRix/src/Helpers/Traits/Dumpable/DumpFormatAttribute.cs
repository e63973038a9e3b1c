/*
 * Attribute for interfaces and classes. When the value to dump is null, the text-dump helpers
 * write its NullObjectFormat.
 */
using System;
using System.Runtime.CompilerServices;

namespace JaltaRix.Helpers.Traits.Dumpable
{
	[AttributeUsage(AttributeTargets.Interface | AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
	public class DumpFormatAttribute : Attribute
	{
		public String NullObjectFormat { get; set; }
		public String DefaultExtension { get; set; }
	}
}
