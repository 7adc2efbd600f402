/*
 * Opaque native value type that takes 64 bytes, as its StructLayout size sets, with no readable
 * fields.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.VisualC;

[StructLayout(LayoutKind.Sequential, Size = 64)]
[NativeCppClass]
[DebugInfoInPDB]
[MiscellaneousBits(65)]
internal struct _TP_CALLBACK_ENVIRON
{
	private long placeholder;
}
