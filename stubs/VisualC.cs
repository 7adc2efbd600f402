// Stand-in for the Microsoft.VisualC attributes of .NET Framework, which .NET 10 lacks.
// They only mark the native structs of Caltetix.HA.MidBase.Util and carry no behaviour.
using System;

namespace Microsoft.VisualC
{
	[AttributeUsage(AttributeTargets.All)]
	public sealed class DebugInfoInPDBAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.All)]
	public sealed class MiscellaneousBitsAttribute : Attribute
	{
		public MiscellaneousBitsAttribute(int miscellaneousBits)
		{
		}
	}
}
