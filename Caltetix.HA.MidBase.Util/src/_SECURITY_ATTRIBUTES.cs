/*
 * Opaque native value type whose StructLayout size fixes it at 24 bytes, larger than its single
 * field.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.VisualC;

[DebugInfoInPDB]
[StructLayout(LayoutKind.Sequential, Size = 24)]
[NativeCppClass]
[MiscellaneousBits(65)]
internal struct _SECURITY_ATTRIBUTES
{
	private long placeholder;
}
