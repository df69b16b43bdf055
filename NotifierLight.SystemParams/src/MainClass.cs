/*
 * Sets up a plugin whose factory gives its metadata and embedded icon and creates monitor
 * instances. Each instance, once started, samples total CPU time and the free space of one chosen
 * drive every second, switching two events on or off. Public properties hold the thresholds and
 * light sequences, grouped by category. TimerTick and StopPlugin share a lock on the instance.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Diagnostics;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Threading;


namespace NotifierLight {

	class SysParamsFactory : IEventPluginFactory, IPluginImageMetadata, IPluginMetadata {
		/// <summary>
		/// Loaded once per factory from the embedded resource stream.
		/// </summary>
		Image plugIn_Image = new Bitmap(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("system"));

		[Browsable(false)]
		string IPluginMetadata.Name {
			get {
				return "SystemParams";
			}
		}

		[Browsable(false)]
		string IPluginMetadata.Description {
			get {
				return "Check system parameters like drive space or CPU usage";
			}
		}

		[Browsable(false)]
		string IPluginMetadata.Author {
			get {
				return "Alex Sample";
			}
		}

		[Browsable(false)]
		string IPluginMetadata.Version {
			get {
				return "1.0.1";
			}
		}

		[Browsable(false)]
		Image IPluginImageMetadata.Icon {
			get {
				return plugIn_Image;
			}
		}

		/// <summary>
		/// Each instance created here gets its own counter, timer and thresholds.
		/// </summary>
		public bool AllowMultipleInstances {
			get {
				return true;
			}
		}

		public IEventPlugin CreateEventPlugin() {
			return new PlugMain();
		}
	}

	public class PlugMain : IEventPlugin {
		Event CPUUsageEvent = new Event("CPUUsage");
		int cPUUsagePercent = 50;

		Event DriveSpaceEvent = new Event("DriveSpace");
		string driveName = "";
		long freeDriveSpaceMB = 500;

		Timer timer;
		PerformanceCounter cpuCounter;

		public void StartPlugin() {
			cpuCounter = new PerformanceCounter();
			cpuCounter.CategoryName = "Processor";
			cpuCounter.CounterName = "% Processor Time";
			cpuCounter.InstanceName = "_Total";
			cpuCounter.NextValue(); //first call always returns 0
			// Due time 0 makes the first tick run at once, so the counter is set up before.
			timer = new Timer(TimerTick, null, 0, 1000);
		}

		public void StopPlugin() {
			// Disposing the timer does not wait for a tick that is running, so the lock does.
			lock (this) {
				timer.Dispose();
				timer = null;

				cpuCounter.Close();
				cpuCounter = null;
			}
		}

		public void TimerTick(object obj) {
			lock (this) {
				// A tick that was due before StopPlugin finds the counter gone.
				if (cpuCounter == null)
					return;
				DriveSpaceEvent.IsOn = CheckDriveSpaceFull(driveName);
				CPUUsageEvent.IsOn = CheckCPUUsage();
			}
		}

		/// <summary>
		/// Empty name means no drive is watched, so the event stays off. A named drive that is
		/// missing or not ready counts as full. With the default 500 MB, a drive with 400 MB free
		/// returns true.
		/// </summary>
		public bool CheckDriveSpaceFull(string driveName) {
			if (driveName != "") {
				DriveInfo[] drives = DriveInfo.GetDrives();
				foreach (DriveInfo driveInfo in drives) {
					if (driveInfo.IsReady && driveInfo.Name == driveName) {
						// Integer division drops partial megabytes, so 524,287,999 bytes counts as
						// 499 MB.
						if ((driveInfo.TotalFreeSpace / 1024 / 1024) <= freeDriveSpaceMB)
							return true;
						return false;
					}
				}
				return true;
			}
			return false;
		}

		public bool CheckCPUUsage() {
			// The value covers the time since the previous call, about one tick. The test is
			// strict, so exactly 50 percent stays off.
			return (cpuCounter.NextValue() > cPUUsagePercent);
		}

		[Category("CPU")]
		public LightSequence CPUUsage {
			get {
				return CPUUsageEvent.Sequence;
			}
			set {
				CPUUsageEvent.Sequence = value;
			}
		}

		[Category("CPU")]
		public int CPUUsagePercent {
			get {
				return cPUUsagePercent;
			}
			set {
				cPUUsagePercent = value;
			}
		}

		[Category("DriveSpace")]
		public LightSequence DriveSpace {
			get {
				return DriveSpaceEvent.Sequence;
			}
			set {
				DriveSpaceEvent.Sequence = value;
			}
		}

		[Category("DriveSpace")]
		[TypeConverter(typeof(ArrayDropDown))]
		public string DriveName {
			get {
				// Reading refreshes the shared drop-down list with the drives present now.
				ArrayDropDown.values = DriveInfo.GetDrives();
				return driveName;
			}
			set {
				driveName = value;
			}
		}

		[Category("DriveSpace")]
		public long FreeDriveSpaceMB {
			get {
				return freeDriveSpaceMB;
			}
			set {
				freeDriveSpaceMB = value;
			}
		}

		/// <summary>
		/// CPU event first, then drive event.
		/// </summary>
		public IEnumerable<Event> GetEvents() {
			yield return CPUUsageEvent;
			yield return DriveSpaceEvent;
		}
	}
}
