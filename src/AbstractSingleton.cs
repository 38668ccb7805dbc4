using System;
using UnityEngine;

/// <summary>
/// AbstractSingleton should be inherited by every singleton.
/// It provides static and public methods useful from all other class.
/// It's responsible to set the instance of created singleton.
/// See SingletonBehaviour and SingletonPrefab for an implementation.
/// </summary>
public abstract class AbstractSingleton<T> : AbstractSingletonBehaviour where T : MonoBehaviour
{
	protected static T _instance;
	protected static bool _didMake = false;

	public static T GetInstance()
	{
		return Instance;
	}

	public static T Instance
	{
		get
		{
			// Exists runs first and adopts a scene instance, so a new GameObject is made only when
			// none is found.
			if ((Exists == false && _didMake == false) || _instance == null)
			{
				var gameObj = new GameObject(typeof(T).Name);
				_SetInstance(gameObj.AddComponent<T>());
			}
			return _instance;
		}
	}

	/// <summary>
	/// T must derive from AbstractSingleton&lt;T&gt;; otherwise the cast gives null and calling
	/// OnSingletonMade throws.
	/// </summary>
	protected static void _SetInstance(T instance)
	{
		_didMake = true;
		_instance = instance;
		(_instance as AbstractSingleton<T>).OnSingletonMade();
	}

	public static void KillAndReset()
	{
		if (_instance != null)
		{
			UnityEngine.Object.Destroy(_instance.gameObject);
			_instance = null;
		}
		_didMake = false;
	}

	/// <summary>
	/// Reading this also caches any instance found in the scene.
	/// </summary>
	public static bool Exists
	{
		get
		{
			if (_instance == null)
			{
				_instance = (T)FindObjectOfType(typeof(T));
			}
			return _instance != null;
		}
		set
		{
		}
	}

	protected virtual void OnSingletonMade()
	{

	}
    
	protected virtual void Awake()
	{
		if (Exists == true)
		{
			// A duplicate loses only this component; its GameObject stays.
			if (_instance != this)
			{
				// Destroy all but the single instance of the class
				Destroy(this);
				return;
			}
		}
		else
		{
			_SetInstance(this as T);
		}
	}

	protected virtual void OnEnable()
	{
		DontDestroyOnLoad(this);
	}

	protected virtual void OnDestroy()
	{
		if (_instance == this)
		{
			_instance = null;
		}
	}
}

/// <summary>
/// AbstractSigleton helper class. Don't inherit directly from this class.
/// Derive from Singleton instead.
/// </summary>
public abstract class AbstractSingletonBehaviour : MonoBehaviour
{
}
