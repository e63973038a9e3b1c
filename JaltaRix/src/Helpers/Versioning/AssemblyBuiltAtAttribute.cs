/*
 * Assembly-level attribute that carries a build timestamp as a string. It is set through the
 * constructor or the named property, and at most one is allowed per assembly.
 */
using System;
using System.Runtime.CompilerServices;

namespace JaltaRix.Helpers.Versioning
{
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false, Inherited = false)]
	public class AssemblyBuiltAtAttribute : Attribute
	{
		public String Timestamp { get; set; }
		public AssemblyBuiltAtAttribute() { }
		public AssemblyBuiltAtAttribute(String timestamp) { Timestamp = timestamp; }
	}
}
