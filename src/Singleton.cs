/*
 * Base of the game's managers: one instance per type, kept across scene loads. The instance is the
 * one already in the scene, or one made on first use on a new object named after the type. A
 * second copy (a scene that carries its own) destroys itself in Awake, so X.instance and
 * Singleton<X>.instance always name the same object.
 */
using UnityEngine;

public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
	static T _instance;

	public static T instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType<T>();
				if (_instance == null)
				{
					// AddComponent runs Awake, which registers the new component.
					_instance = new GameObject(typeof(T).Name).AddComponent<T>();
				}
			}
			return _instance;
		}
	}

	protected virtual void Awake()
	{
		if (_instance != null && _instance != this)
		{
			Destroy(gameObject);
			return;
		}

		_instance = this as T;
		if (transform.parent == null)
		{
			DontDestroyOnLoad(gameObject);
		}
	}
}
