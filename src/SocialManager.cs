/*
 * Keeps one manager per social service and turns each on or off for a player account. Each Enable
 * method creates its manager from the prefab on first use, registers its callbacks, subscribes
 * Dir.am.OnAccountUpdated and keeps it across scene loads before logging the player in. Later
 * calls reuse that manager and only log in again. Each Disable method logs out any existing
 * manager. When the player has an id for that service, it passes AddRemoveqCredential a credential
 * built from that id and null, then syncs the account to the server.
 */
using UnityEngine;
using ElriNex;

public class SocialManager : Singleton<SocialManager>
{
    public FacebookManager facebookManagerPrefab;
    public GPGManager gpgManagerPrefab;
    public GCManager gcManagerPrefab;

    private FacebookManager fbm;
    private GPGManager gpgm;
    private GCManager gcm;

    public void EnableFB(OurPlayerAccount player)
    {
        if (fbm == null)
        {
            fbm = Instantiate(facebookManagerPrefab);
            // Callbacks and the account-updated subscription are added only here, at creation, so
            // repeated Enable calls add no duplicate handlers.
            fbm.RegisterCallbacks();
            fbm.AccountUpdatedCallbacks += Dir.am.OnAccountUpdated;
            DontDestroyOnLoad(fbm);
        }
        fbm.Login(player, false);
    }

    public void DisableFB(OurPlayerAccount player)
    {
        if (fbm == null)
        {
            //  it's okay
        }
        else
        {
            fbm.Logout();
        }

        if (!string.IsNullOrEmpty(player.fbId))
        {
            player.AddRemoveqCredential(new FBCredential(player.fbId, null));
            // The friend list is cleared along with the credential before the sync.
            player.FBFriends = null;
            Dir.am.SyncUpdatesToServer(player);
        }
        else
        {
            //  it's okay
        }
    }

    public void EnableGC(OurPlayerAccount player)
    {
        if (gcm == null)
        {
            gcm = Instantiate(gcManagerPrefab);
            gcm.RegisterCallbacks();
            gcm.AccountUpdatedCallbacks += Dir.am.OnAccountUpdated;
            DontDestroyOnLoad(gcm);
        }
        gcm.Login(player, false);
    }

    public void DisableGC(OurPlayerAccount player)
    {
        if (gcm == null)
        {
            //  it's okay
        }
        else
        {
            gcm.Logout();
        }

        if (!string.IsNullOrEmpty(player.gcId))
        {
            player.AddRemoveqCredential(new GCCredential(player.gcId, null));
            player.GCFriends = null;
            Dir.am.SyncUpdatesToServer(player);
        }
        else
        {
            // Unlike DisableFB, an empty gcId is logged as an error, though the logout above has
            // already run.
            SLog.e("ClientController::DisableGC - called while player's " + player + " gcId is null.");
        }
    }

    public void EnableGPG(OurPlayerAccount player)
    {
        if (gpgm == null)
        {
            gpgm = Instantiate(gpgManagerPrefab);
            gpgm.RegisterCallbacks();
            gpgm.AccountUpdatedCallbacks += Dir.am.OnAccountUpdated;
            DontDestroyOnLoad(gpgm);
        }
        gpgm.Login(player, false);
    }

    public void DisableGPG(OurPlayerAccount player)
    {
        if (gpgm == null)
        {
            //  it's okay
        }
        else
        {
            gpgm.Logout();
        }

        if (!string.IsNullOrEmpty(player.gpgId))
        {
            player.AddRemoveqCredential(new GPGCredential(player.gpgId, null));
            Dir.am.SyncUpdatesToServer(player);
        }
        else
        {
            SLog.e("ClientController::DisableGPG - called while local player's " + player + " gpgId is null!");
            //  it's okay
        }
    }

    public void SendSocialAchievements(OurPlayerAccount acco)
    {
        // Accounts with Xiits set send nothing.
        if (acco.Xiits)
        {
            return;
        }

        // Sends only when the manager is logged in as this account's own gpgId, so another
        // signed-in user never receives these achievements; the GC branch below applies the same
        // rule.
        if (gpgm != null && gpgm.LoginStatus == LoginStatus.LoggedIn && acco.gpgId == gpgm.UserId)
        {
            gpgm.SendSocialAchievements(acco);
        }
        else
        {
            //  it's okay
        }

        if (gcm != null && gcm.LoginStatus == LoginStatus.LoggedIn && acco.gcId == gcm.UserId)
        {
            gcm.SendSocialAchievements(acco);
        }
        else
        {
            //  it's okay
        }
    }
}
