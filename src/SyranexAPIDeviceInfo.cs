/*
 * Defines serializable data shapes for device sign-up and installation details such as OS, screen
 * size, sensors, memory, time zone and app identity. Public fields on [Serializable] classes are
 * what Unity's serializers read and write. DeviceInfo wraps a single InstallationInfo under a
 * device field.
 */
using System;
using UnityEngine;

public static class SyranexAPIDeviceInfo
{
	[Serializable]
	public class SignupData
	{
		public string email;

		public string deviceToken;
	}

	[Serializable]
	public class InstallationInfo
	{
		[Serializable]
		public class DeviceOS
		{
			public string name;
		}

		[Serializable]
		public class DeviceResolution
		{
			public int height;

			public int width;
		}

		[Serializable]
		public class DeviceSupports
		{
			public bool accelerometer;

			public bool gyroscope;
		}

		[Serializable]
		public class DeviceMemory
		{
			public int graphicMemorySize;

			public int maxTextureSize;

			public int systemMemorySize;
		}

		[Serializable]
		public class DeviceDatetime
		{
			public string timezone;
		}

		[Serializable]
		public class DeviceApp
		{
			public string id;

			public string name;

			public string version;
		}

		public DeviceOS os;

		public DeviceResolution resolution;

		public DeviceSupports supports;

		public DeviceMemory memory;

		public DeviceDatetime datetime;

		public DeviceApp app;

		/// <summary>
		/// Creates every nested object up front, so callers can set fields like resolution.width
		/// without null checks.
		/// </summary>
		public InstallationInfo()
		{
			this.os = new DeviceOS();
			this.resolution = new DeviceResolution();
			this.supports = new DeviceSupports();
			this.memory = new DeviceMemory();
			this.datetime = new DeviceDatetime();
			this.app = new DeviceApp();
		}
	}

	[Serializable]
	public class DeviceInfo
	{
		public InstallationInfo device;
	}
}
