/*
 * Opaque native value type fixed at 8 bytes by StructLayout; its single int field is private.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.VisualC;

[DebugInfoInPDB]
[StructLayout(LayoutKind.Sequential, Size = 8)]
[MiscellaneousBits(65)]
[NativeCppClass]
internal struct _ldiv_t
{
	private int placeholder;
}
