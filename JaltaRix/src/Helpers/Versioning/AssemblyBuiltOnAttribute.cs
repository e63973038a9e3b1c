using System;
using System.Runtime.CompilerServices;

namespace JaltaRix.Helpers.Versioning
{
	/// <summary>
	/// At most one per assembly. The hash is kept as given.
	/// </summary>
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false, Inherited = false)]
	public class AssemblyBuiltOnAttribute : Attribute
	{
		public String MachineHash { get; set; }
		public AssemblyBuiltOnAttribute() { }
		public AssemblyBuiltOnAttribute(String machineHash) { MachineHash = machineHash; }
	}
}
