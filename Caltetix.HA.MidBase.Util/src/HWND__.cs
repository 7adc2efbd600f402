/*
 * Declares HWND__ as an opaque native value type with a fixed 4-byte sequential layout.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.VisualC;

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
[DebugInfoInPDB]
[MiscellaneousBits(65)]
internal struct HWND__
{
	private int placeholder;
}
