/*
 * Talks to the game server. sendPacket posts the request as JSON (RequestPacketFrame: code = the
 * class name after "ToS_", data = the request) to BTBuildHelper.serverUrl and reads the reply as
 * the ToC_ class of the same code. A reply with errCode != 0, an unreadable reply, a failed or
 * timed out request go to onRequestError (PopupManager shows them and may resend); the callback
 * runs only for good replies, after the user values every ToC_UBase carries were copied into
 * GlobalDataManager.UserData. PopupWait covers the screen while requests are in flight.
 *
 * Requests of a signed-in user (ToS_UBase) get userId and accessToken filled in, and the headers
 * X-Access-Token and X-Hmac: base64 HMAC-SHA256 of the body bytes with the key of the login reply.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using JsonFx.Json;
using UnityEngine;

public class NetworkManager : Singleton<NetworkManager>
{
	public enum ErrorReason
	{
		timeout,			// no reply in time: resending is offered
		packetParsingError,	// the reply is not the expected packet
		responseCodeError,	// an HTTP error status
		wwwError,			// the request failed (no connection ...)
		serverError,		// the server answered errCode != 0; errorData is the reply text (ToC_Error)
		unknown				// the reply code names no ToC_ class
	}

	public const int timeout = 30;	// seconds

	public byte[] hmac;
	public event Action<ToS_Base, ErrorReason, object, Action<ToC_Base>> onRequestError;

	int packetsInFlight = 0;
	GameObject waitPopup;

	public void sendPacket(ToS_Base req, Action<ToC_Base> callback = null)
	{
		StartCoroutine(Cor_SendPacket(req, callback));
	}

	IEnumerator Cor_SendPacket(ToS_Base req, Action<ToC_Base> callback)
	{
		string code = req.GetType().Name.Substring("ToS_".Length);

		ToS_UBase userReq = req as ToS_UBase;
		if (userReq != null)
		{
			userReq.userId = GlobalDataManager.UserData.userID;
			userReq.accessToken = GlobalDataManager.UserData.accessToken;
		}

		RequestPacketFrame frame = new RequestPacketFrame();
		frame.code = code;
		frame.data = req;
		byte[] body = Encoding.UTF8.GetBytes(JsonWriter.Serialize(frame));

		Dictionary<string, string> headers = new Dictionary<string, string>();
		headers["Content-Type"] = "application/json";
		if (userReq != null)
		{
			headers["X-Access-Token"] = GlobalDataManager.UserData.accessToken ?? string.Empty;
			if (hmac != null)
			{
				using (HMACSHA256 sha = new HMACSHA256(hmac))
					headers["X-Hmac"] = Convert.ToBase64String(sha.ComputeHash(body));
			}
		}

		showWait(true);
		WWW www = new WWW(BTBuildHelper.serverUrl, body, headers);
		float start = Time.realtimeSinceStartup;
		while (!www.isDone && Time.realtimeSinceStartup - start <= timeout)
			yield return null;
		showWait(false);

		if (!www.isDone || (www.error != null && Coroutines.TinyWWW.isTimeout(www.error)))
		{
			www.Dispose();
			requestError(req, ErrorReason.timeout, null, callback);
			yield break;
		}
		if (!string.IsNullOrEmpty(www.error))
		{
			bool httpStatus = www.error.Length > 3 && char.IsDigit(www.error[0]) && www.error[3] == ' ';
			requestError(req, httpStatus ? ErrorReason.responseCodeError : ErrorReason.wwwError, www.error, callback);
			yield break;
		}

		string text = www.text;
		Type resType = typeof(ToC_Base).Assembly.GetType("ToC_" + code);
		if (resType == null)
		{
			requestError(req, ErrorReason.unknown, text, callback);
			yield break;
		}

		ToC_Base res = null;
		try
		{
			res = JsonReader.Deserialize(text, resType) as ToC_Base;
		}
		catch (Exception)
		{
		}
		if (res == null)
		{
			requestError(req, ErrorReason.packetParsingError, text, callback);
			yield break;
		}
		if (res.errCode != 0)
		{
			requestError(req, ErrorReason.serverError, text, callback);
			yield break;
		}

		ToC_UBase userRes = res as ToC_UBase;
		if (userRes != null)
			applyUserData(userRes);

		if (callback != null)
			callback(res);
	}

	void requestError(ToS_Base req, ErrorReason reason, object errorData, Action<ToC_Base> callback)
	{
		Debug.LogWarning(string.Format("request {0} failed : {1} {2}", req.GetType().Name, reason, errorData));
		if (onRequestError != null)
			onRequestError(req, reason, errorData, callback);
	}

	static void applyUserData(ToC_UBase res)
	{
		GlobalDataManager.UserData.userRuby = res.userRuby;
		GlobalDataManager.UserData.userChargedRuby = res.userChargedRuby;
		GlobalDataManager.UserData.userFreeRuby = res.userFreeRuby;
		GlobalDataManager.UserData.userCoin = res.userCoin;
		GlobalDataManager.UserData.userChargedCoin = res.userChargedCoin;
		GlobalDataManager.UserData.userFreeCoin = res.userFreeCoin;
		GlobalDataManager.UserData.userHeart = res.userHeart;
		GlobalDataManager.UserData.userinfHeartTime = res.userinfHeartTime;
		GlobalDataManager.UserData.userGachaTicket = res.userGachaTicket;
		GlobalDataManager.UserData.userCoinGachaTicket = res.userCoinGachaTicket;
		GlobalDataManager.UserData.packetUpdTime = GOHelper.GetUnixTimeAtNow();
	}

	// PopupWait is up while at least one request is in flight.
	void showWait(bool show)
	{
		packetsInFlight += show ? 1 : -1;
		if (show && packetsInFlight == 1)
		{
			waitPopup = Singleton<PopupManager>.instance.Open("PopupWait");
		}
		else if (!show && packetsInFlight == 0 && waitPopup != null)
		{
			Singleton<PopupManager>.instance.Close(waitPopup);
			waitPopup = null;
		}
	}

	#region Image
	// Downloads a picture; the callback gets null when it failed.
	public void sendDownloadImg(string url, Action<Texture2D> callback)
	{
		StartCoroutine(Cor_DownloadImg(url, callback));
	}

	public void sendDownloadImg(string url, UI2DSprite target)
	{
		sendDownloadImg(url, (Texture2D texture) => {
			if (texture != null && target != null)
				target.sprite2D = Sprite.Create(texture, new Rect(Vector2.zero, new Vector2(texture.width, texture.height)), Vector2.zero);
		});
	}

	IEnumerator Cor_DownloadImg(string url, Action<Texture2D> callback)
	{
		WWW www = new WWW(url);
		float start = Time.realtimeSinceStartup;
		while (!www.isDone && Time.realtimeSinceStartup - start <= timeout)
			yield return null;

		Texture2D texture = (www.isDone && string.IsNullOrEmpty(www.error)) ? www.texture : null;
		www.Dispose();
		if (callback != null)
			callback(texture);
	}
	#endregion
}
