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

	// ログ出力先のハンドル（logHandle: メインログ、イベントログも兼ねる / exLogHandle: _ex ログ）
	internal static unsafe void* logHandle;

	internal static unsafe void* exLogHandle;

	internal static __enative_startup_state __native_startup_state;

	// uint.MaxValue = DllMain / vcclrit の中ではない
	internal static uint __native_dllmain_reason = uint.MaxValue;

	internal static uint __native_vcclrit_reason = uint.MaxValue;

	// 既定ドメイン初期化済み、ネイティブ初期化済み、後処理が必要、この領域で C ランタイムを開始した
	internal static bool defaultDomainInitialized;

	internal static bool defaultDomainNativeInitialized;

	internal static bool needsUninitialization;

	internal static bool startedCRuntime;

	// 読み込まれているモジュールの数
	internal static int moduleCount;

	// 終了処理リスト（先頭、末尾、容量）
	internal static unsafe delegate*<void>* __onexitbegin_m;

	internal static unsafe delegate*<void>* __onexitend_m;

	internal static ulong __exit_list_size_m;

	[DllImport("logutil", CallingConvention = CallingConvention.Cdecl, EntryPoint = "log_write")]
	public static extern unsafe int log_write(void* pLrph, int iLevel, uint iEventId, [MarshalAs(UnmanagedType.LPUTF8Str)] string iText);

	/// <summary>
	/// True in the default domain, which is the only one under .NET.
	/// </summary>
	internal static bool IsDefaultDomain()
	{
		return true;
	}

	/// <summary>
	/// True when the module has native parts to start.
	/// </summary>
	internal static bool HasNative()
	{
		return true;
	}

	/// <summary>
	/// Marks the default domain as initialized.
	/// </summary>
	internal static void SetDefaultDomainInitialized()
	{
		defaultDomainInitialized = true;
	}

	/// <summary>
	/// Uninitializes the default domain once the last module instance has left.
	/// </summary>
	internal static unsafe void UninitializeAfterLastModule()
	{
		UninitializeDefaultDomain(null);
	}

	/// <summary>
	/// The initialization steps that Initialize runs.
	/// </summary>
	internal static unsafe void InitializeModule(LanguageSupport* support)
	{
		if (NeedsInitialization())
		{
			InitializeDefaultAppDomain(support);
			defaultDomainNativeInitialized = true;
		}
		appDomainInitialized = 1;
		needsUninitialization = true;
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
		for (delegate*<void>* p = __onexitend_m; p > __onexitbegin_m;)
		{
			(*--p)();
		}
		__onexitend_m = __onexitbegin_m;
	}

	/// <summary>
	/// Stores the lock object in lockHandle as a GCHandle.
	/// </summary>
	internal static unsafe void AllocLockHandle(object value)
	{
		lockHandle = GCHandle.ToIntPtr(GCHandle.Alloc(value)).ToPointer();
	}

	/// <summary>
	/// The lock object, or null when none is stored.
	/// </summary>
	internal static unsafe object GetLockObject()
	{
		return lockHandle != null ? GCHandle.FromIntPtr(new IntPtr(lockHandle)).Target : null;
	}

	/// <summary>
	/// Frees the lock object's handle.
	/// </summary>
	internal static unsafe void FreeLockHandle()
	{
		if (lockHandle != null)
		{
			GCHandle.FromIntPtr(new IntPtr(lockHandle)).Free();
			lockHandle = null;
		}
	}
}
