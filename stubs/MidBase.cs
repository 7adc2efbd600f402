// Stand-in for the host's middleware (Caltetix.HA.MidBase): the provider base class that the host
// service loads, and the install folder, read from HA_INSTALL_PATH instead of the Windows registry.
using System;

namespace Caltetix.HA.MidBase.Provider
{
	public abstract class ProviderBase
	{
		public abstract bool Load();

		public abstract bool Unload();
	}
}

namespace Caltetix.HA.MidBase.Core
{
	public static class Configuration
	{
		/// <summary>
		/// The install folder that Init has read.
		/// </summary>
		public static string InstallPath { get; private set; }

		public static void Init()
		{
			string path = Environment.GetEnvironmentVariable("HA_INSTALL_PATH");
			if (string.IsNullOrEmpty(path))
			{
				throw new InvalidOperationException("HA_INSTALL_PATH is not set.");
			}
			InstallPath = path;
		}
	}
}
