// Stand-in for SteamManager (the helper script shipped with Steamworks.NET): the single component that starts
// Steam. Steam is never present here, so it never initializes.
using UnityEngine;

public class SteamManager : MonoBehaviour
{
	static SteamManager instance;

	/// <summary>The single SteamManager; made (on its own persistent object) on first use if none exists.</summary>
	public static SteamManager Instance
	{
		get
		{
			if (instance == null) instance = new GameObject("SteamManager").AddComponent<SteamManager>();
			return instance;
		}
	}

	/// <summary>Whether the Steam API started; always false, as no Steam client is present.</summary>
	public static bool Initialized => false;

	void Awake()
	{
		if (instance != null && instance != this) { Destroy(gameObject); return; }
		instance = this;
		DontDestroyOnLoad(gameObject);
	}

	/// <summary>Starts the Steam API; without a Steam client this fails, leaving Initialized false.</summary>
	public void Initialize() { }
}
