using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Caltetix.HA.MidBase.Util;

/// <summary>
/// ログ出力先の初期化と書き込み。
/// </summary>
public partial class LogUtilCLP
{
	// ログファイルの最大サイズ（バイト）。これを超えると .1 に移してから書き込む
	private const int LogMaxSize = 10 * 1024 * 1024;

	/// <summary>
	/// ログ出力先を初期化します。まだ開いていない出力先だけを開きます。
	/// </summary>
	public static void Init()
	{
		unsafe
		{
			// The outputs are named after the program: <name>.log and <name>_ex.log.
			string name = AppDomain.CurrentDomain.FriendlyName;
			if (Module1.logHandle == null)
			{
				Module1.logHandle = Open(name);
			}
			if (Module1.exLogHandle == null)
			{
				Module1.exLogHandle = Open(name + "_ex");
			}
		}
	}

	private static unsafe void* Open(string name)
	{
		void* handle = null;
		IntPtr nativeName = Marshal.StringToCoTaskMemUTF8(name);
		IntPtr app = Marshal.StringToCoTaskMemUTF8("HA");
		try
		{
			Module1.log_init((sbyte*)nativeName, &handle, LogMaxSize, 0, (sbyte*)app, (sbyte*)nativeName);
		}
		finally
		{
			Marshal.FreeCoTaskMem(nativeName);
			Marshal.FreeCoTaskMem(app);
		}
		return handle;
	}

	/// <summary>
	/// メインログ（イベントログを兼ねる）に1行出力します。
	/// </summary>
	private static void LogWrite(int level, uint eventId, string file, int line, string function, string format, string[] args)
	{
		unsafe
		{
			Module1.log_write(Module1.logHandle, level, eventId, Fill(format, args));
		}
	}

	/// <summary>
	/// _ex ログに1行出力します。
	/// </summary>
	private static void LogWrite_ex(int level, uint eventId, string file, int line, string function, string format, string[] args)
	{
		unsafe
		{
			Module1.log_write(Module1.exLogHandle, level, eventId, Fill(format, args));
		}
	}

	/// <summary>
	/// Each "%s" of the format takes the next argument; arguments beyond the last "%s" are not used.
	/// </summary>
	private static string Fill(string format, string[] args)
	{
		var text = new StringBuilder();
		int next = 0;
		for (int i = 0; i < format.Length; i++)
		{
			if (format[i] == '%' && i + 1 < format.Length && format[i + 1] == 's')
			{
				if (next < args.Length)
				{
					text.Append(args[next++]);
				}
				i++;
			}
			else
			{
				text.Append(format[i]);
			}
		}
		return text.ToString();
	}
}
