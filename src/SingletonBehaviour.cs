using UnityEngine;

/// <summary>
/// SingletonBehaviour<T> derives from AbstractSingleton<T> and MonoBehaviour.
/// All its childs need to be GameObject components.
/// </summary>
public class SingletonBehaviour<T> : AbstractSingleton<T> where T : MonoBehaviour
{
    protected override void OnSingletonMade()
    {
		gameObject.name = "Single " + GetType().Name;
        // Reading SingletonManager.Instance creates the manager on first use; this object then
        // lives under it.
        gameObject.transform.SetParent(SingletonManager.Instance.transform);
    }
}
