// Stand-in for Steamworks.NET (the Steamworks C# wrapper): the calls the game makes, answering as the API does when
// no Steam client is running (nothing happens, false, 0).
namespace Steamworks
{
	public struct AppId_t
	{
		public uint m_AppId;

		public AppId_t(uint value) { m_AppId = value; }
	}

	public enum EOverlayToStoreFlag { k_EOverlayToStoreFlag_None = 0 }

	public static class SteamFriends
	{
		/// <summary>Opens the Steam overlay store page; without Steam there is no overlay.</summary>
		public static void ActivateGameOverlayToStore(AppId_t nAppID, EOverlayToStoreFlag eFlag) { }
	}

	/// <summary>Steam Cloud storage; without Steam it is unavailable and holds no files.</summary>
	public static class SteamRemoteStorage
	{
		public static bool FileExists(string pchFile) => false;
		public static long GetFileTimestamp(string pchFile) => 0;
		public static bool IsCloudEnabledForAccount() => false;
		public static bool IsCloudEnabledForApp() => false;
		public static bool FileWrite(string pchFile, byte[] pvData, int cubData) => false;
		public static int GetFileSize(string pchFile) => 0;
		public static int FileRead(string pchFile, byte[] pvData, int cubDataToRead) => 0;
	}
}
