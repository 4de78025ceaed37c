using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Static directory of the game's managers and current objects. GameManager.Start fills most of
/// them; the ones nothing assigns are looked up from the scene when read.
/// </summary>
public static class Dir
{
	public static GameManager gm;
	public static MenuManager mm;
	public static OurAccountManager am;
	public static OurPlayerAccount acco;
	public static HighscoresManager hsm;
	public static IAPManager iap;
	public static LanguageManager lm;
	public static SaveLoad save;
	public static SocialManager sm;
	public static MusicPlayer music;
	public static Share share;
	public static EventSystem es;
	public static JavelinRules rules;
	public static GameHUD hud;
	public static AchievementsManager achm;
	public static AdManager adm;
	public static JavelinNetworkManager nm;
	public static PracticeGameController pgc;
	public static CompetitionGameController cgc;
	public static OnlineGameController ogc;
	public static JavelinLevel lev;
	public static Thrower thrower;
	public static JavelinController javelin;
	public static GameHelpController help;
	// The social managers set themselves when SocialManager creates them.
	public static FacebookManager fbm;
	public static GCManager gcm;
	public static GPGManager gpgm;

	public static Camera cam { get { return Camera.main; } }
	public static CameraFollow cf { get { return Find<CameraFollow>(); } }
	public static ServerController sc { get { return ServerController.Exists ? ServerController.Instance : null; } }
	public static JavelinNetworkPlayer lnp { get { return JavelinNetworkPlayer.Local; } }

	// The current mode's controller; practice until a mode is chosen.
	static GameController _gc;
	public static GameController gc
	{
		get { return _gc != null ? _gc : pgc; }
		set { _gc = value; }
	}

	// The competition this client plays: set by the online game controller, else the one spawned.
	static NetworkCompetitionState _ncs;
	public static NetworkCompetitionState ncs
	{
		get { return _ncs != null ? _ncs : Find<NetworkCompetitionState>(); }
		set { _ncs = value; }
	}

	static T Find<T>() where T : Object
	{
		return (T)Object.FindObjectOfType(typeof(T));
	}
}
