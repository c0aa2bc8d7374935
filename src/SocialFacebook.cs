/*
 * Drives the Facebook SDK through init, login, profile and friend loading, link sharing, app
 * requests, app invites and logout, and reports outcomes through caller-supplied callbacks. Login
 * runs InitFaceBook, then InitCallback, then FBLogin, and goes either through AuthCallBack or a
 * check against stored credentials before reaching DealWithFBMenus. From there SetUserProfile and
 * SetUserFriends fill UIManager.instance.list_SNSFriendInfo before success is signalled. The
 * static UserFB_* fields, that shared list and the three callback fields are shared state.
 * InitFaceBook and AppRequest both overwrite the callbacks, so only the most recent caller is
 * notified. OnError is the common failure exit: it logs, starts a logout and calls the error
 * callback.
 */
using Facebook.Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using JsonFx.Json;
using UnityEngine;

/// <summary>
/// Shape of the JSON returned for the user's own name and picture; the field names must match the
/// response keys for JsonReader to fill them.
/// </summary>
public class FBMyData
{
    public string name;
    public FBPicture picture;
}

/// <summary>
/// Shape of the friends response; paging is kept as an untyped object and is not read here.
/// </summary>
public class FBFriendData
{
    public List<FBData> data;
    public System.Object paging;
}

/// <summary>
/// One friend entry; SetUserFriends copies only id and the picture url, not name, into
/// SNSFriendInfo.
/// </summary>
public class FBData
{
    public string id;
    public string name;
    public FBPicture picture;
}

/// <summary>
/// The picture object wraps its fields in a nested data object, so the image address is read as
/// picture.data.url.
/// </summary>
public class FBPicture
{
    public FBPictureData data;
}

public class FBPictureData
{
    public bool is_silhouette;
    public string url;
}

public class FBFriendInfo
{
    public string id;
    public string name;
    public string url;
}

public class SocialFacebook : Singleton<SocialFacebook>
{
    /// <summary>
    /// UserFB_Id and UserFB_AccessToken are set by DealWithFBMenus, and UserFB_Name by
    /// SetUserProfile; all stay at their defaults until a login reaches those methods.
    /// </summary>
    public static string UserFB_Id = null;
    public static string UserFB_Name;
    public static string UserFB_AccessToken;

    /// <summary>
    /// Set only by AuthCallBack, and true only when there is no error, no cancellation and the SDK
    /// reports a logged-in session.
    /// </summary>
    public static bool b_Logined = false;

    /// <summary>
    /// Shared by the login flow and AppRequest; whichever entry point ran last decides which
    /// callbacks fire, including from OnError.
    /// </summary>
    private Action successCallBack;
    private Action cancelCallBack;
    private Action errorCallBack;

    /// <summary>
    /// Stores the callbacks before anything asynchronous starts, because every later step of the
    /// login chain reads them from these fields.
    /// </summary>
    public void InitFaceBook(Action _successCallBack = null, Action _errorCallBack = null, Action _cancelCallBack = null)
    {
        successCallBack = _successCallBack;
        errorCallBack = _errorCallBack;
        cancelCallBack = _cancelCallBack;

        // When the SDK is already initialized, Init is skipped and login starts at once, so
        // repeated calls do not initialize twice.
        if (FB.IsInitialized == false)
        {
            // Initialize the Facebook SDK
            FB.Init(InitCallback, OnHideUnity);
        }
        else
        {
            // Already initialized, signal an app activation App Event
            FB.ActivateApp();
            FBLogin();
        }
    }

    /// <summary>
    /// Runs after FB.Init finishes; when init fails, only errorCallBack fires, with no logout
    /// because no session exists yet.
    /// </summary>
    private void InitCallback()
    {
        if (FB.IsInitialized)
        {
            // Signal an app activation App Event
            FB.ActivateApp();
            FBLogin();
        }
        else
        {
            if (errorCallBack != null)
                errorCallBack();
        }
    }

    /// <summary>
    /// The SDK passes false while its own UI covers the game; a timeScale of 0 freezes time-scaled
    /// updates until it passes true again.
    /// </summary>
    private void OnHideUnity(bool isGameShown)
    {
        if (!isGameShown)
        {
            // Pause the game - we will need to hide
            Time.timeScale = 0;
        }
        else
        {
            // Resume the game - we're getting focus again
            Time.timeScale = 1;
        }
    }

    /// <summary>
    /// Decides between a fresh permission login and reusing the current session; reuse is only
    /// accepted when the session matches the user ID and token saved in PlayerPrefs.
    /// </summary>
    private void FBLogin()
    {
        if (!FB.IsLoggedIn)
        {
            var perms = new List<string>() { "email", "public_profile", "user_friends" };
            FB.LogInWithReadPermissions(perms, AuthCallBack);
        }
        else
        {
            var aToken = AccessToken.CurrentAccessToken;
            // Missing keys default to empty, and empty values skip decryption, so an unsaved
            // account falls into the empty check below.
            var localUserID = PlayerPrefs.GetString("UserSnsID", string.Empty);
            var localAccessToken = PlayerPrefs.GetString("UserSnsToken", string.Empty);

            localUserID = string.IsNullOrEmpty(localUserID) ? string.Empty : AES.AESDecrypt256(localUserID, "YOUR_AES_256_KEY_32_CHARACTERS__");
            localAccessToken = string.IsNullOrEmpty(localAccessToken) ? string.Empty : AES.AESDecrypt256(localAccessToken, "YOUR_AES_256_KEY_32_CHARACTERS__");

            // An active session with nothing saved to compare against is discarded by logging out
            // and logging in again through FBLogoutAfterLogin.
            if (string.IsNullOrEmpty(localUserID) || string.IsNullOrEmpty(localAccessToken))
            {
                FBLogoutAfterLogin();
                return;
            }

            // A session for a different user than the saved one is treated as an error; OnError
            // gets null, so it logs an empty string, then logs out and calls errorCallBack.
            if (!localUserID.Equals(aToken.UserId))
            {
                OnError(null);
            }
            else if (!localAccessToken.Equals(aToken.TokenString))
            {
                // Same user but a changed token: a new login is requested so AuthCallBack sees the
                // current token.
                var perms = new List<string>() { "email", "public_profile", "user_friends" };
                FB.LogInWithReadPermissions(perms, AuthCallBack);
            }
            else
            {
                // 이미 로그인 되어 있을때
                DealWithFBMenus();
            }
        }
    }

    /// <summary>
    /// Reports exactly one outcome: error goes to OnError, cancel goes to cancelCallBack, and
    /// success goes on to DealWithFBMenus. Success without a logged-in session is also treated as
    /// an error.
    /// </summary>
    private void AuthCallBack(IResult result)
    {
        b_Logined = result.Error == null && !result.Cancelled && FB.IsLoggedIn;

        if (result.Error != null)
        {
            OnError(result);
            return;
        }
        else
        {
            if (result.Cancelled)
            {
                //페북 팝업 취소
                if (cancelCallBack != null)
                    cancelCallBack();
            }
            else
            {
                if (FB.IsLoggedIn)
                    DealWithFBMenus();
                else
                    OnError(result);
            }
        }
    }

    /// <summary>
    /// Copies the current token into the static fields, then fetches the profile only when the
    /// shared list is empty. For example, with 5 entries already loaded, success fires immediately
    /// with no API call. If the SDK is not logged in, neither branch runs and no callback fires.
    /// </summary>
    private void DealWithFBMenus()
    {
        AccessToken aToken = AccessToken.CurrentAccessToken;
        UserFB_Id = aToken.UserId;
        UserFB_AccessToken = aToken.TokenString;

        //로그인이 되었지만 리스트가 없을때
        if(FB.IsLoggedIn && UIManager.instance.list_SNSFriendInfo.Count == 0)
        {
            FB.API("/me?fields=name,picture", HttpMethod.GET, SetUserProfile);
        }

        //로그인이 되었고 리스트가 있을때
        if (FB.IsLoggedIn && UIManager.instance.list_SNSFriendInfo.Count > 0)
        {
            if (successCallBack != null)
                successCallBack();
        }
    }

    /// <summary>
    /// Clears the shared list and adds the user's own entry first, so index 0 is always the current
    /// user, before friends are appended.
    /// </summary>
    private void SetUserProfile(IResult result)
    {
        if (result.Error != null)
        {
            OnError(result);
            return;
        }

        UIManager.instance.list_SNSFriendInfo.Clear();

        FBMyData myData = JsonReader.Deserialize<FBMyData>(result.RawResult);

        SNSFriendInfo mInfo = new SNSFriendInfo();
        mInfo.userType = (int)LOGINTYPE.FACEBOOK;
        mInfo.snsId = UserFB_Id;
        mInfo.url = myData.picture.data.url;

        UserFB_Name = myData.name;

        UIManager.instance.list_SNSFriendInfo.Add(mInfo);

        // Success is signalled only after this friends request completes, not after the profile
        // alone.
        FB.API("/me/friends?fields=id,name,picture", HttpMethod.GET, SetUserFriends);
    }

    /// <summary>
    /// An empty error string counts as success here. A null parse result or a missing data array is
    /// an error, while an empty array succeeds with only the user's own entry; for example, 3
    /// friends give a list count of 4.
    /// </summary>
    private void SetUserFriends(IResult result)
    {
        if (!string.IsNullOrEmpty(result.Error))
        {
            OnError(result);
            return;
        }

        FBFriendData friendData = JsonReader.Deserialize<FBFriendData>(result.RawResult);
        if (friendData == null || friendData.data == null)
        {
            OnError(result);
            return;
        }

        for (int i = 0; i < friendData.data.Count; i++)
        {
            SNSFriendInfo sInfo = new SNSFriendInfo();
            sInfo.snsId = friendData.data[i].id;
            sInfo.url = friendData.data[i].picture.data.url;
            sInfo.userType = (int)LOGINTYPE.FACEBOOK;

            UIManager.instance.list_SNSFriendInfo.Add(sInfo);
        }

        friendData = null;

        if (successCallBack != null)
            successCallBack();
    }

    private void SetUserInvitableFriends(IResult result)
    {

    }

    // 리치 링크 공유 버튼 후 바로 리턴
    public void ShareLink()
    {
        // The callback ignores the result, so callers get no share outcome.
        FB.FeedShare(
            string.Empty,
            new Uri("http://naver.com"),
            "BT21",
            "Play Puzzle Game",
            "Draw Puzzle",
            new Uri("http://goo.gl/yBdaSZ"),
            string.Empty,
            ShareLinkCallBack
        );
    }

    private void ShareLinkCallBack(IResult result)
    {
        //링크 공유 누른 후 누를때마다 리턴됨
    }

    /// <summary>
    /// Overwrites all three callbacks; the "app_non_users" filter limits the request dialog to
    /// people who do not use the app.
    /// </summary>
    public void AppRequest(Action _successCallBack, Action _errorCallBack, Action _cancelCallBack)
    {
        successCallBack = _successCallBack;
        errorCallBack = _errorCallBack;
        cancelCallBack = _cancelCallBack;

        FB.AppRequest(
            "Draw & Clear!",
            null,
            new List<object>() { "app_non_users" },
            null,
            null,
            null,
            "PUZZLE STAR BT21",
            AppRequestCallBack
        );
    }

    private void AppRequestCallBack(IResult result)
    {
        if (!string.IsNullOrEmpty(result.Error))
        {
            OnError(result);
        }
        else
        {
            if (result.Cancelled)
            {
                if (cancelCallBack != null)
                    cancelCallBack();
            }
            else
            {
                // Success requires a non-empty raw result; an empty one goes to OnError, which
                // also logs the user out.
                if (string.IsNullOrEmpty(result.RawResult) == false)
                {
                    if (successCallBack != null)
                        successCallBack();
                }
                else
                {
                    OnError(result);
                }
            }
        }
    }

    public void AppInvite()
    {
        // The app link arrives in DeepLinkCallBack, which decides whether to start an invite.
        FB.GetAppLink(DeepLinkCallBack);
    }

    private void DeepLinkCallBack(IAppLinkResult result)
    {
        // The popup opens for every result, even when the URL is empty.
        var p = Singleton<PopupManager>.instance.Open<PopupSystem>(false);
        p.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK, false, 0f);
        p.SetSystemText("COM_EPISODENUM", result.Url);

        if (!String.IsNullOrEmpty(result.Url))
        {
            string reqStr = "request_ids";
            var uri = new Uri(result.Url);
            // A plain substring search on the query; for "?request_ids=1" it returns 1, and the
            // invite starts only when the key is present.
            var req = uri.Query.IndexOf(reqStr);
            if (req != -1)
            {
                AppInviteStart(result.Url);
            }
        }
    }

    private void AppInviteStart(string url)
    {
        FB.Mobile.AppInvite(new Uri(url), null, AppInviteCallBack);
    }

    private void AppInviteCallBack(IAppInviteResult result)
    {
        var p = Singleton<PopupManager>.instance.Open<PopupSystem>(false);
        p.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK, false, 0f);
        p.SetSystemText("COM_EPISODENUM", result.RawResult);
    }

    public void GetThumbnailImage(string url, Action<Texture2D> callBack)
    {
        // When the url is empty, callBack is never invoked, so callers must not wait on it.
        if (!string.IsNullOrEmpty(url))
            Singleton<NetworkManager>.instance.sendDownloadImg(url, callBack);
    }

    public void FBLogout()
    {
        StartCoroutine(Cor_Logout());
    }

    /// <summary>
    /// Waits one frame at a time until the SDK reports logged out; nothing is notified when it
    /// finishes.
    /// </summary>
    private IEnumerator Cor_Logout()
    {
        FB.LogOut();

        while (FB.IsLoggedIn)
        {
            yield return null;
        }
    }

    public void FBLogoutAfterLogin()
    {
        StartCoroutine(Cor_LogoutAfterLogin());
    }

    /// <summary>
    /// Starts the new permission login only after the SDK reports logged out, so AuthCallBack
    /// receives the fresh session.
    /// </summary>
    private IEnumerator Cor_LogoutAfterLogin()
    {
        FB.LogOut();

        while (FB.IsLoggedIn)
        {
            yield return null;
        }

        var perms = new List<string>() { "email", "public_profile", "user_friends" };
        FB.LogInWithReadPermissions(perms, AuthCallBack);
    }

    private void AppInviteCallBack(IAppRequestResult result)
    {

    }

    /// <summary>
    /// The logout coroutine is started but not awaited, so errorCallBack runs before the logout has
    /// finished.
    /// </summary>
    private void OnError(IResult result)
    {
        Debug.LogError(result != null ? result.Error : string.Empty);
        StartCoroutine(Cor_Logout());

        if (errorCallBack != null)
            errorCallBack();
    }
}
