// Stand-in for the Facebook SDK for Unity. No one is signed in unless the host or a test signs in.
namespace Facebook.Unity
{
	public static class FB
	{
		public static bool IsLoggedIn { get; set; }
	}
}
