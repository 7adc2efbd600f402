/*
 * Declares HINSTANCE__ as an opaque native value type laid out sequentially in 4 bytes.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.VisualC;

[StructLayout(LayoutKind.Sequential, Size = 4)]
[MiscellaneousBits(65)]
[DebugInfoInPDB]
[NativeCppClass]
internal struct HINSTANCE__
{
	private int placeholder;
}
