using UnityEngine;

/// <summary>
/// SingletonPrefab<T> derives from AbstractSingleton<T> and MonoBehaviour.
/// If no instance of the singleton exists, it will automatically be created
/// by instantiating a prefab.
/// </summary>
public class SingletonPrefab<T> : AbstractSingleton<T> where T : MonoBehaviour
{
    public static new T GetInstance()
    {
        return Instance;
    }

    /// <summary>
    /// Hides the base Instance; only calls made through this type load the Resources prefab named
    /// after T, which must carry a T.
    /// </summary>
    public static new T Instance
    {
        get
        {
            if ((Exists == false && _didMake == false) || _instance == null)
            {
                var gameObj = Instantiate(Resources.Load<GameObject>(typeof(T).Name));
                _SetInstance(gameObj.GetComponent<T>());
            }
            return _instance;
        }
    }

    protected override void OnSingletonMade()
    {
        base.OnSingletonMade();
        name = "Single " + GetType().Name;
        DontDestroyOnLoad(gameObject);
    }
}
