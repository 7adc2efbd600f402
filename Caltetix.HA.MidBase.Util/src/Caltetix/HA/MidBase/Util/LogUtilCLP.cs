using System;
using System.Runtime.InteropServices;

namespace Caltetix.HA.MidBase.Util;

/// <summary>
/// ログユーティリティ向けのC#/CLIラッパークラスです。
/// </summary>
public partial class LogUtilCLP
{
	/// <summary>
	/// Private constructor; the class is used only through its static members.
	/// </summary>
	private LogUtilCLP()
	{
	}

	/// <summary>
	/// ログ出力先の後処理を行ないます。
	/// </summary>
	public static void Term()
	{
		unsafe
		{
			// Each handle is set to null after log_term so a repeated Term does not close it
			// twice, and the next log call runs Init again.
			if (Module1.logHandle != null)
			{
				Module1.log_term(Module1.logHandle);
				Module1.logHandle = null;
			}
			if (Module1.exLogHandle != null)
			{
				Module1.log_term(Module1.exLogHandle);
				Module1.exLogHandle = null;
			}
		}
	}

	/// <summary>
	/// VERBOSE用ログ情報を1行出力します。
	/// </summary>
	/// <param name="strMessage">ログ出力するメッセージ</param>
	/// <param name="ex">例外</param>
	public static void Trace(string strMessage, Exception ex)
	{
		unsafe
		{
			// Initializes lazily if either output is missing, so logging works without an explicit
			// setup call.
			if (Module1.logHandle == null || Module1.exLogHandle == null)
			{
				Init();
			}
			// ex must not be null, because ex.ToString() is called on it. The message and the
			// exception text are separated by a newline.
			// The same text goes to both outputs; level 8 is used for trace, 4 for info, 2 for
			// warn and 1 for error.
			LogWrite(8, 0u, "", 0, "", "%s", new string[1] { strMessage + "\n" + ex.ToString() });
			LogWrite_ex(8, 0u, "", 0, "", "%s", new string[1] { strMessage + "\n" + ex.ToString() });
		}
	}

	/// <summary>
	/// VERBOSE用ログ情報を1行出力します。
	/// </summary>
	/// <param name="strMessage">ログ出力するメッセージ</param>
	public static void Trace(string strMessage)
	{
		unsafe
		{
			if (Module1.logHandle == null || Module1.exLogHandle == null)
			{
				Init();
			}
			LogWrite(8, 0u, "", 0, "", "%s", new string[1] { strMessage });
			LogWrite_ex(8, 0u, "", 0, "", "%s", new string[1] { strMessage });
		}
	}

	/// <summary>
	/// INFO用ログ情報を1行出力します。
	/// </summary>
	/// <param name="strMessage">ログ出力するメッセージ</param>
	/// <param name="ex">例外</param>
	public static void Info(string strMessage, Exception ex)
	{
		unsafe
		{
			if (Module1.logHandle == null || Module1.exLogHandle == null)
			{
				Init();
			}
			LogWrite(4, 0u, "", 0, "", "%s", new string[1] { strMessage + "\n" + ex.ToString() });
			LogWrite_ex(4, 0u, "", 0, "", "%s", new string[1] { strMessage + "\n" + ex.ToString() });
		}
	}

	/// <summary>
	/// INFO用ログ情報を1行出力します。
	/// </summary>
	/// <param name="strMessage">ログ出力するメッセージ</param>
	public static void Info(string strMessage)
	{
		unsafe
		{
			if (Module1.logHandle == null || Module1.exLogHandle == null)
			{
				Init();
			}
			LogWrite(4, 0u, "", 0, "", "%s", new string[1] { strMessage });
			LogWrite_ex(4, 0u, "", 0, "", "%s", new string[1] { strMessage });
		}
	}

	/// <summary>
	/// WARN用ログ情報を1行出力します。
	/// </summary>
	/// <param name="strMessage">ログ出力するメッセージ</param>
	/// <param name="ex">例外</param>
	public static void Warn(string strMessage, Exception ex)
	{
		unsafe
		{
			if (Module1.logHandle == null || Module1.exLogHandle == null)
			{
				Init();
			}
			LogWrite(2, 0u, "", 0, "", "%s", new string[1] { strMessage + "\n" + ex.ToString() });
			LogWrite_ex(2, 0u, "", 0, "", "%s", new string[1] { strMessage + "\n" + ex.ToString() });
		}
	}

	/// <summary>
	/// WARN用ログ情報を1行出力します。
	/// </summary>
	/// <param name="strMessage">ログ出力するメッセージ</param>
	public static void Warn(string strMessage)
	{
		unsafe
		{
			if (Module1.logHandle == null || Module1.exLogHandle == null)
			{
				Init();
			}
			LogWrite(2, 0u, "", 0, "", "%s", new string[1] { strMessage });
			LogWrite_ex(2, 0u, "", 0, "", "%s", new string[1] { strMessage });
		}
	}

	/// <summary>
	/// ERROR用ログ情報を1行出力します。
	/// </summary>
	/// <param name="strMessage">ログ出力するメッセージ</param>
	/// <param name="ex">例外</param>
	public static void Error(string strMessage, Exception ex)
	{
		unsafe
		{
			if (Module1.logHandle == null || Module1.exLogHandle == null)
			{
				Init();
			}
			LogWrite(1, 0u, "", 0, "", "%s", new string[1] { strMessage + "\n" + ex.ToString() });
			LogWrite_ex(1, 0u, "", 0, "", "%s", new string[1] { strMessage + "\n" + ex.ToString() });
		}
	}

	/// <summary>
	/// ERROR用ログ情報を1行出力します。
	/// </summary>
	/// <param name="strMessage">ログ出力するメッセージ</param>
	public static void Error(string strMessage)
	{
		unsafe
		{
			if (Module1.logHandle == null || Module1.exLogHandle == null)
			{
				Init();
			}
			LogWrite(1, 0u, "", 0, "", "%s", new string[1] { strMessage });
			LogWrite_ex(1, 0u, "", 0, "", "%s", new string[1] { strMessage });
		}
	}

	/// <summary>
	/// EVENT用ログ情報を1行出力します。
	/// </summary>
	/// <param name="eid">出力するイベントログID</param>
	/// <param name="isEventLogger">イベントログに出力する場合TRUE 通常はFALSE</param>
	/// <param name="arg">ログに埋め込む一意情報</param>
	public static void EventLog(uint eid, [MarshalAs(UnmanagedType.U1)] bool isEventLogger, params string[] arg)
	{
		unsafe
		{
			string format = null;
			// When isEventLogger is false, nothing is written.
			if (isEventLogger)
			{
				int count = arg.Length;
				// At most 10 parameters are used; for example, 12 arguments give a format of ten
				// "%s" and the last two are ignored.
				if (count > 10)
				{
					count = 10;
				}
				for (int i = 0; i < count; i++)
				{
					format += "%s";
				}
				// Only logHandle is checked here, because event entries go only to LogWrite and not
				// to LogWrite_ex.
				if (Module1.logHandle == null)
				{
					Init();
				}
				// With no arguments the format string would stay null, so a single empty string is
				// written in its place.
				if (arg.Length == 0)
				{
					LogWrite(32768, eid, "", 0, "", "%s", new string[1] { "" });
					return;
				}
				LogWrite(32768, eid, "", 0, "", format, arg);
			}
		}
	}
}
