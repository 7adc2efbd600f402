// The host's part: what the host service does with the provider, and no more. It loads the
// monitor, waits until a line is entered or standard input ends, and unloads it.
using System;
using Caltetix.HA.SystemResourceMonitor.MonitorFunction;

var monitor = new SRMMonitor();
monitor.Load();
Console.ReadLine();
monitor.Unload();
