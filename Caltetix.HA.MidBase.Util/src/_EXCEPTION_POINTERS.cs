/*
 * Opaque 16-byte native type, reached here only through the pointer that __FrameUnwindFilter
 * takes.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.VisualC;

[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 16)]
[DebugInfoInPDB]
[MiscellaneousBits(65)]
internal struct _EXCEPTION_POINTERS
{
	private long placeholder;
}
