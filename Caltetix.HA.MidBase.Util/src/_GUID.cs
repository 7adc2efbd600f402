/*
 * Opaque native value type; its StructLayout size reserves 16 bytes, though its only field is an
 * int.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.VisualC;

[StructLayout(LayoutKind.Sequential, Size = 16)]
[DebugInfoInPDB]
[MiscellaneousBits(65)]
[UnsafeValueType]
[NativeCppClass]
internal struct _GUID
{
	private int placeholder;
}
