/*
 * Plays a one-shot reward animation in which a coin, heart or ruby icon flies from a start point
 * to an end point, bursts there, and the top bar is refreshed to show the new amount. ShowIcon
 * hides every child effect and hands off to a coroutine. That coroutine blocks input with the
 * front guard for the whole sequence and lifts it only at the end. The object switches itself off
 * when done, so each call reactivates it first.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;

public class FlyingIcon : MonoBehaviour
{
  public GameObject obj_StartEffect;
  public GameObject obj_Coin;
  public GameObject obj_Heart;
  public GameObject obj_Ruby;

  public GameObject obj_CoinBullet;
  public GameObject obj_HeartBullet;
  public GameObject obj_RubyBullet;

  public GameObject obj_CoinEndEffect;
  public GameObject obj_HeartEndEffect;
  public GameObject obj_RubyEndEffect;

  System.Action endCallBack;

  public void ShowIcon(string _type, Vector3 _startWorldPos, Vector3 _endWorldPos, System.Action _endCallBack = null)
  {
    endCallBack = _endCallBack;

    gameObject.SetActive(true);

    obj_StartEffect.SetActive(false);
    obj_Coin.SetActive(false);
    obj_Ruby.SetActive(false);
    obj_Heart.SetActive(false);
    obj_CoinBullet.SetActive(false);
    obj_RubyBullet.SetActive(false);
    obj_HeartBullet.SetActive(false);
    obj_CoinEndEffect.SetActive(false);
    obj_RubyEndEffect.SetActive(false);
    obj_HeartEndEffect.SetActive(false);

    StartCoroutine(CorShowFlyingIcon(_type, _startWorldPos, _endWorldPos));
  }

  IEnumerator CorShowFlyingIcon(string _type, Vector3 _startWorldPos, Vector3 _endWorldPos)
  {
    Singleton<PopupManager>.instance.enableFrontGuard(true);

    Vector3 resolutionSize = Vector2.zero;
    Scene scene = SceneManager.GetActiveScene();
    GameObject[] objs = scene.GetRootGameObjects();

    foreach (GameObject obj in objs)
    {
      UIRoot root = obj.GetComponent<UIRoot>();
      if (root != null)
      {
        resolutionSize = new Vector3(root.manualWidth, root.manualHeight, 0f);
        break;
      }
    }

    obj_StartEffect.transform.position = _startWorldPos;
    obj_StartEffect.SetActive(true);

    float dis = Mathf.Sqrt(Mathf.Pow(_endWorldPos.x - _startWorldPos.x, 2) + Mathf.Pow(_endWorldPos.y - _startWorldPos.y, 2));
    float time = 0.8f;
    time = Mathf.Min(time, 0.8f);

    //포물선 움직임 중심좌표	 
    Vector3 centerPos = new Vector3((_startWorldPos.x > 0 ? -dis : dis) * 0.15f, dis * 0.1f, 0f) + _startWorldPos;
    // The control point sits 15% of the start-to-end distance sideways, away from the side of the
    // screen the icon starts on, and 10% of it above the start. For example, start (1,0) and end
    // (1,2) give distance 2 and control point (0.7,0.2). The Catmull-Rom path through it bows the
    // flight, and InCubic makes the icon speed up toward the end.
    Vector3[] pathPos = { _startWorldPos, centerPos, _endWorldPos };

    // Types other than RUBY, HEART, HEART_FREE and COIN show no icon, but they still play a sound
    // and run the full timing.
    switch (_type)
    {
      case "RUBY":
        obj_Ruby.SetActive(true);
        obj_RubyBullet.SetActive(true);
        obj_RubyBullet.transform.position = _startWorldPos;
        obj_RubyBullet.transform.DOPath(pathPos, time, PathType.CatmullRom).SetEase(Ease.InCubic);
        break;
      case "HEART":
      case "HEART_FREE":
        obj_Heart.SetActive(true);
        obj_HeartBullet.SetActive(true);
        obj_HeartBullet.transform.position = _startWorldPos;
        obj_HeartBullet.transform.DOPath(pathPos, time, PathType.CatmullRom).SetEase(Ease.InCubic);
        break;
      case "COIN":
        obj_Coin.SetActive(true);
        obj_CoinBullet.SetActive(true);
        obj_CoinBullet.transform.position = _startWorldPos;
        obj_CoinBullet.transform.DOPath(pathPos, time, PathType.CatmullRom).SetEase(Ease.InCubic);
        break;
    }

    // HEART_FREE reuses the heart clip, heart_buy. Other types map to their lowercased name plus
    // _buy, so COIN plays coin_buy.
    if (_type.Equals("HEART_FREE"))
    {
      PlaySound("HEART");
    }
    else
    {
      PlaySound(_type);
    }

    yield return new WaitForSeconds(time);

    switch (_type)
    {
      case "RUBY":
        obj_RubyBullet.SetActive(false);
        obj_RubyEndEffect.SetActive(true);
        obj_RubyEndEffect.transform.position = _endWorldPos;
        break;
      case "HEART":
      case "HEART_FREE":
        obj_HeartBullet.SetActive(false);
        obj_HeartEndEffect.SetActive(true);
        obj_HeartEndEffect.transform.position = _endWorldPos;
        break;
      case "COIN":
        obj_CoinBullet.SetActive(false);
        obj_CoinEndEffect.SetActive(true);
        obj_CoinEndEffect.transform.position = _endWorldPos;
        break;
    }

    yield return new WaitForSeconds(0.5f);

    // The top bar is refreshed only after the end burst has shown for half a second, so its
    // counter changes as the icon lands.
    Singleton<PopupManager>.instance.panelUITop.SetTopUI();

    yield return new WaitForSeconds(0.2f);

    // Deactivating the object stops this coroutine at its next yield, so the callback and guard
    // release below still run only because no yield follows.
    gameObject.SetActive(false);

    if (endCallBack != null)
    {
      endCallBack.Invoke();
    }

    Singleton<PopupManager>.instance.enableFrontGuard(false);
  }

  void PlaySound(string _type)
  {
    Singleton<SoundManager>.instance.PlaySound(_type.ToLowerInvariant() + "_buy", false, 0f, true);
  }
}
