using UnityEngine;

public abstract class PersistentMonoBehaviour<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T _instance = null;

    /// <summary>
    /// The first Awake makes this object the instance; a later Awake on another object
    /// destroys that whole GameObject.
    /// </summary>
    private void Awake()
    {
        if (_instance == null)
        {
            _instance = this as T;
        }
        else if (_instance != this)
        {
            Destroy(gameObject);
            return;
        }
        DontDestroyOnLoad(gameObject);
        Init();
    }

    protected abstract void Init();

    public static T Instance
    {
        get
        {
            return _instance;
        }
    }

    public static void KillInstance()
    {
        if (_instance != null)
        {
            Destroy(_instance.gameObject);
            _instance = null;
        }
    }
}
