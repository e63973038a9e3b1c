/*
 * Assembly-level attribute that records the repository, revision and codebase hash of a build. At
 * most one is allowed per assembly.
 */
using System;
using System.Runtime.CompilerServices;

namespace JaltaRix.Helpers.Versioning
{
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false, Inherited = false)]
	public class AssemblyBuiltFromAttribute : Attribute
	{
		public String Repository { get; set; }
		public String Revision { get; set; }
		public String CodebaseHash { get; set; }
		public AssemblyBuiltFromAttribute() { }
		/// <summary>
		/// With this form CodebaseHash stays null. The parameterless form leaves all three
		/// properties null.
		/// </summary>
		public AssemblyBuiltFromAttribute(String repository, String revision) { Repository = repository; Revision = revision; }
		public AssemblyBuiltFromAttribute(String repository, String revision, String codebaseHash) { Repository = repository; Revision = revision; CodebaseHash = codebaseHash; }
	}
}
