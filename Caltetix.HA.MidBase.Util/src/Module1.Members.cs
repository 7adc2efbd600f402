using System;
using System.Runtime.InteropServices;

/// <summary>
/// Module1 の残りのメンバー: ログ出力先のハンドル、起動状態のフラグと終了処理リスト、ロックオブジェクトの保持。
/// </summary>
internal partial class Module1
{
	/// <summary>
	/// Startup progress of a part of the module.
	/// </summary>
	internal class Progress
	{
		internal enum State
		{
			Unknown
		}
	}

	internal enum __enative_startup_state
	{
		__uninitialized
	}

	/// <summary>
	/// Language support data; its first 8 bytes hold the StringRoot.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct LanguageSupport
	{
		private long placeholder;
	}

	/// <summary>
	/// 8 bytes: the GCHandle that AllocRoot stores.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct StringRoot
	{
		private long placeholder;
	}

	/// <summary>
	/// Marks this module, for GetThisModuleHandle.
	/// </summary>
	internal class ThisModule
	{
	}

	// ログ出力先のハンドル（ep: メインログ、イベントログも兼ねる / eo: _ex ログ）
	internal static unsafe void* ep;

	internal static unsafe void* eo;

	internal static __enative_startup_state __native_startup_state;

	// uint.MaxValue = DllMain / vcclrit の中ではない
	internal static uint __native_dllmain_reason = uint.MaxValue;

	internal static uint __native_vcclrit_reason = uint.MaxValue;

	// ap: 既定ドメイン初期化済み、at: ネイティブ初期化済み、ar: 後処理が必要、bc: この領域で C ランタイムを開始した
	internal static bool ap;

	internal static bool at;

	internal static bool ar;

	internal static bool bc;

	// 読み込まれているモジュールの数
	internal static int au;

	// 終了処理リスト（先頭、末尾、容量）
	internal static unsafe delegate*<void>* co;

	internal static unsafe delegate*<void>* cp;

	internal static ulong cn;

	[DllImport("logutil", CallingConvention = CallingConvention.Cdecl, EntryPoint = "log_write")]
	public static extern unsafe int log_write(void* pLrph, int iLevel, uint iEventId, [MarshalAs(UnmanagedType.LPUTF8Str)] string iText);

	/// <summary>
	/// True in the default domain, which is the only one under .NET.
	/// </summary>
	internal static bool ew()
	{
		return true;
	}

	/// <summary>
	/// True when the module has native parts to start.
	/// </summary>
	internal static bool ey()
	{
		return true;
	}

	/// <summary>
	/// Marks the default domain as initialized.
	/// </summary>
	internal static void fb()
	{
		ap = true;
	}

	/// <summary>
	/// Uninitializes the default domain once the last module instance has left.
	/// </summary>
	internal static unsafe void fs()
	{
		UninitializeDefaultDomain(null);
	}

	/// <summary>
	/// The initialization steps that Initialize runs.
	/// </summary>
	internal static unsafe void fp(LanguageSupport* support)
	{
		if (NeedsInitialization())
		{
			InitializeDefaultAppDomain(support);
			at = true;
		}
		appDomainInitialized = 1;
		ar = true;
	}

	/// <summary>
	/// Runs the exit functions registered for this domain, the last one first.
	/// </summary>
	internal static unsafe void _app_exit_callback()
	{
		for (delegate*<void>* p = __onexitend_app_domain; p > __onexitbegin_app_domain;)
		{
			(*--p)();
		}
		__onexitend_app_domain = __onexitbegin_app_domain;
	}

	/// <summary>
	/// Runs the exit functions registered for the process, the last one first.
	/// </summary>
	internal static unsafe void _exit_callback()
	{
		for (delegate*<void>* p = cp; p > co;)
		{
			(*--p)();
		}
		cp = co;
	}

	/// <summary>
	/// Stores the lock object in lockHandle as a GCHandle.
	/// </summary>
	internal static unsafe void ge(object value)
	{
		lockHandle = GCHandle.ToIntPtr(GCHandle.Alloc(value)).ToPointer();
	}

	/// <summary>
	/// The lock object, or null when none is stored.
	/// </summary>
	internal static unsafe object gf()
	{
		return lockHandle != null ? GCHandle.FromIntPtr(new IntPtr(lockHandle)).Target : null;
	}

	/// <summary>
	/// Frees the lock object's handle.
	/// </summary>
	internal static unsafe void gg()
	{
		if (lockHandle != null)
		{
			GCHandle.FromIntPtr(new IntPtr(lockHandle)).Free();
			lockHandle = null;
		}
	}
}
