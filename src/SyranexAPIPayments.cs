/*
 * Serializable purchase payloads, each pairing a user GUID with a store receipt, one per platform.
 */
using System;

public static class SyranexAPIPayments
{
	[Serializable]
	public class AndroidPurchase
	{
		public string UserGUID;

		public string Receipt;
	}

	[Serializable]
	public class IOSPurchase
	{
		public string UserGUID;

		public string Receipt;
	}
}
