/*
 * Opaque native value type of 48 bytes, as its StructLayout size sets, with no accessible members.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.VisualC;

[StructLayout(LayoutKind.Sequential, Size = 48)]
[NativeCppClass]
[DebugInfoInPDB]
[MiscellaneousBits(65)]
internal struct _iobuf
{
	private long placeholder;
}
