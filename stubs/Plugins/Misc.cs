// Stand-ins for small plugins: UniAndroidPermission (grants everything), NativeShare and Clipboard (record what they were given),
// and Unity's Standard Assets image effect BlurOptimized (no effect, nothing is drawn).
using System;
using UnityEngine;

public enum AndroidPermission
{
	READ_PHONE_STATE, WRITE_EXTERNAL_STORAGE
}

public static class UniAndroidPermission
{
	public static bool IsPermitted(AndroidPermission permission) { return true; }

	public static void RequestPermission(AndroidPermission permission, Action onAllow = null, Action onDeny = null, Action onDenyAndNeverAskAgain = null)
	{
		if (onAllow != null) onAllow();
	}
}

public static class NativeShare
{
	// What the last Share call was given (read by tests and the host).
	public static string LastBody, LastSubject, LastUrl, LastFilePath, LastChooserText;
	public static int ShareCount;

	public static void Share(string body, string filePath = null, string url = null, string subject = "", string mimeType = "text/html", bool chooser = false, string chooserText = "Select sharing app")
	{
		LastBody = body;
		LastFilePath = filePath;
		LastUrl = url;
		LastSubject = subject;
		LastChooserText = chooserText;
		ShareCount++;
		Debug.Log("NativeShare: " + body);
	}
}

public static class Clipboard
{
	// The text last copied.
	public static string text = "";

	public static void copyTextToClipboard(string value) { text = value ?? ""; }
}

namespace UnityStandardAssets.ImageEffects
{
	public class PostEffectsBase : MonoBehaviour { }

	public class BlurOptimized : PostEffectsBase { }
}
