/*
 * Declares HDC__ as an opaque native C++ value type, laid out sequentially in exactly 4 bytes.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.VisualC;

[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 4)]
[DebugInfoInPDB]
[MiscellaneousBits(65)]
internal struct HDC__
{
	private int placeholder;
}
