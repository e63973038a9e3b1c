/*
 * Assembly-level attribute that carries a build user hash as a string. It is set through the
 * constructor or the named property, and at most one is allowed per assembly.
 */
using System;
using System.Runtime.CompilerServices;

namespace JaltaRix.Helpers.Versioning
{
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false, Inherited = false)]
	public class AssemblyBuiltByAttribute : Attribute
	{
		public String UserHash { get; set; }
		public AssemblyBuiltByAttribute() { }
		public AssemblyBuiltByAttribute(String userHash) { UserHash = userHash; }
	}
}
