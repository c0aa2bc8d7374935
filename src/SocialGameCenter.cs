/*
 * Wraps Google Sign-In in a component that survives scene loads and is found or created on demand.
 * Init stores success and failure callbacks, builds the sign-in configuration once and starts
 * sign-in. OnAuthenticationFinished stores the signed-in user and fires one callback. The getters
 * read from the stored user, and Logout clears it, so the next Init signs in again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using Google;

public class SocialGameCenter : MonoBehaviour
{
    private static SocialGameCenter m_instance = null;
    /// <summary>
    /// Searches the scene on every access and creates a new GameObject only when none exists;
    /// m_instance is reassigned each time rather than used as a cache.
    /// </summary>
    public static SocialGameCenter Instance
    {
        get
        {
            m_instance = UnityEngine.Object.FindObjectOfType<SocialGameCenter>();

            if (m_instance == null)
            {
                GameObject obj = new GameObject("SocialGameCenter");
                m_instance = obj.AddComponent<SocialGameCenter>();
            }
            return m_instance;
        }
    }

    /// <summary>
    /// Created on the first Init and reused afterwards.
    /// </summary>
    GoogleSignInConfiguration configuration;
    Action _successCallBack;
    Action _failedCallBack;

    GoogleSignInUser user;

    private string jsonString = string.Empty;
    private class TokenJson
    {
        public string publicKeyUrl;
        public long timestamp;
        public string signature;
        public string salt;
        public string playerId;
        public string bundleId;
    }

    /// <summary>
    /// Keeps the object across scene loads so the stored user and callbacks persist.
    /// </summary>
    void Awake()
    {
        DontDestroyOnLoad(this.gameObject);
    }

    public void Init(Action successCallBack, Action failedCallBack)
    {
        _successCallBack = successCallBack;
        _failedCallBack = failedCallBack;

        // A stored user short-circuits sign-in only when a success callback is given; with a null
        // success callback, sign-in runs again.
        if (user != null && _successCallBack != null)
        {
            _successCallBack();

            return;
        }

        string webId = "YOUR_ANDROID_WEB_CLIENT_ID.apps.googleusercontent.com";

        // iOS uses its own web client ID, and every other platform keeps the default.
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            webId = "YOUR_IOS_WEB_CLIENT_ID.apps.googleusercontent.com";
        }

        if (configuration == null)
        {
            configuration = new GoogleSignInConfiguration
            {
                WebClientId = webId,
                // Requests an ID token be generated.  
                // This OAuth token can be used to
                // identify the player to other services such as Firebase.
                RequestIdToken = true
            };
        }

        // The flags below modify the shared configuration object itself, so the cached instance
        // carries them on later calls too.
        GoogleSignIn.Configuration = configuration;
        GoogleSignIn.Configuration.UseGameSignIn = false;
        GoogleSignIn.Configuration.RequestIdToken = true;

        // No scheduler is passed to ContinueWith, so OnAuthenticationFinished and the callbacks it
        // fires may run off Unity's main thread.
        GoogleSignIn.DefaultInstance.SignIn().ContinueWith(OnAuthenticationFinished);
    }

    private IEnumerator WaitGetToken(Action successCallBack, Action failedCallBack)
    {
        yield break;
    }

    /// <summary>
    /// Returns null until a sign-in has succeeded, and again after Logout.
    /// </summary>
    public string GetUserID()
    {
        if (this.user == null)
            return null;
        else
            return user.UserId;
    }

    /// <summary>
    /// Requires a completed sign-in, since it reads the stored user directly.
    /// </summary>
    public string getUserName()
    {
        return this.user.DisplayName;
    }

    public Uri getImageUrl()
    {
        if (user != null)
            return this.user.ImageUrl;
        else
            return null;
    }

    /// <summary>
    /// An ID token is present because RequestIdToken is set on the configuration.
    /// </summary>
    public string GetToken()
    {
        if (user == null)
        {
            Debug.Log("not logged in.");
            return null;
        }
        else
        {
            return user.IdToken;
        }
    }

    private bool Login(Action<bool> callback)
    {
        return true;
    }

    /// <summary>
    /// Fires exactly one callback. A fault logs the first inner exception as a SignInException, or
    /// the whole exception if there is none, then calls the failure callback. Cancellation also
    /// counts as failure, and only a completed task stores the user.
    /// </summary>
    internal void OnAuthenticationFinished(Task<GoogleSignInUser> task)
    {
        if (task.IsFaulted)
        {
            using (IEnumerator<Exception> enumerator =
                    task.Exception.InnerExceptions.GetEnumerator())
            {
                if (enumerator.MoveNext())
                {
                    GoogleSignIn.SignInException error =
                            (GoogleSignIn.SignInException)enumerator.Current;
                    Debug.Log("google login fail. error status : " + error.Status + " " + error.Message);

                    if (_failedCallBack != null)
                        _failedCallBack();
                }
                else
                {
                    Debug.Log("Got Unexpected Exception?!?" + task.Exception);

                    if (_failedCallBack != null)
                        _failedCallBack();
                }
            }
        }
        else if (task.IsCanceled)
        {
            if (_failedCallBack != null)
                _failedCallBack();
        }
        else
        {
            user = task.Result;
            
            if (_successCallBack != null)
                _successCallBack();
        }
        
    }

    /// <summary>
    /// The callbacks are kept, and the null user makes the next Init perform a full sign-in.
    /// </summary>
    public void Logout()
    {
        GoogleSignIn.DefaultInstance.SignOut();
        user = null;
    }
}
