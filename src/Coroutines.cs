/*
 * Wraps WWW downloads as coroutines: each public method starts a request and yields to wait, which
 * polls once per frame until the request finishes or its timeout in seconds passes. It then passes
 * the result code, and the text or bytes only on code 0, to onDone, and disposes the request after
 * onDone returns.
 */
using System;
using System.Collections;
using UnityEngine;

public class Coroutines
{
	// Small WWW downloads for coroutines. Result codes: 0 done, 1 timed out, 2 failed.
	public static class TinyWWW
	{
		public static IEnumerator getText(string url, int timeout, Action<int, string> onDone)
		{
			WWW www = new WWW(url);
			int code = 0;
			yield return wait(www, timeout, false, c => code = c);
			onDone(code, (code == 0) ? www.text : null);
			www.Dispose();
		}

		public static IEnumerator getBytes(string url, int timeout, Action<int, byte[]> onDone)
		{
			WWW www = new WWW(url);
			int code = 0;
			yield return wait(www, timeout, false, c => code = c);
			onDone(code, (code == 0) ? www.bytes : null);
			www.Dispose();
		}

		// With checkTime the download time adds up in DataLoader.m_DownloadTime; past
		// m_DownCheckTime the quality choice popup opens once (DataLoader closes it at the end).
		public static IEnumerator getBytes(string url, int timeout, bool checkTime, Action<int, byte[], WWW> onDone)
		{
			WWW www = new WWW(url);
			int code = 0;
			yield return wait(www, timeout, checkTime, c => code = c);
			// The WWW is disposed as soon as onDone returns, so the callback must read anything it
			// needs from it before returning.
			onDone(code, (code == 0) ? www.bytes : null, www);
			www.Dispose();
		}

		static IEnumerator wait(WWW www, int timeout, bool checkTime, Action<int> setCode)
		{
			// Real time since startup keeps counting while timeScale is 0; e.g. a timeout of 10
			// started at 3.0 s gives up once the clock passes 13.0 s.
			float start = Time.realtimeSinceStartup;
			float last = start;
			while (!www.isDone)
			{
				if (Time.realtimeSinceStartup - start > timeout)
				{
					setCode(1);
					yield break;
				}

				if (checkTime)
				{
					// Only the time since the previous frame's check is added, so each frame
					// counts once toward the shared total.
					DataLoader.m_DownloadTime += Time.realtimeSinceStartup - last;
					if (DataLoader.m_DownloadTime > DataLoader.m_DownCheckTime && !DataLoader.m_IsOpenDownCheck)
					{
						DataLoader.m_IsOpenDownCheck = true;
						Singleton<PopupManager>.instance.Open<PopupQualityselect>();
					}
				}
				last = Time.realtimeSinceStartup;
				yield return null;
			}

			// A finished request whose error text mentions a timeout still reports 1, not 2.
			if (string.IsNullOrEmpty(www.error))
				setCode(0);
			else
				setCode(isTimeout(www.error) ? 1 : 2);
		}

		public static bool isTimeout(string error)
		{
			// The match ignores case, so both "Connection timed out" and "Request Timeout" count.
			return error.IndexOf("timed out", StringComparison.OrdinalIgnoreCase) >= 0 || error.IndexOf("timeout", StringComparison.OrdinalIgnoreCase) >= 0;
		}
	}
}
