/*
 * Defines serializable payloads for analytics events: one event carries identifiers, an event
 * type, ten string parameters and a creation stamp, and a batch wraps an array of them.
 */
using System;

public static class SyranexAPIEvents
{
	[Serializable]
	public class AppCustomEvent
	{
		public string deviceToken;

		public int eventType;

		public string sessionGuid;

		public string appId;

		public string installationGuid;

		public string userGuid;

		public string googleCID;

		public string param1;

		public string param2;

		public string param3;

		public string param4;

		public string param5;

		public string param6;

		public string param7;

		public string param8;

		public string param9;

		public string param10;

		public string createdAt;
	}

	[Serializable]
	public class AppCustomEventBatch
	{
		public AppCustomEvent[] EventBatch;

		/// <summary>
		/// Allocates length slots that all start null, so callers must fill each one.
		/// </summary>
		public AppCustomEventBatch(int length)
		{
			this.EventBatch = new AppCustomEvent[length];
		}
	}
}
