/*
 * Root singleton for play mode. It renames itself, calls GetInstance on several managers so they
 * exist, and adds a Purchaser and the bad-word filter prefab as children if the scene has none.
 * Finally base.OnEnable marks it DontDestroyOnLoad.
 */
using UnityEngine;
using Crosstales.BWF.Manager;

public class SingletonManager : AbstractSingleton<SingletonManager>
{
    protected override void OnEnable()
    {
        // Outside play mode it returns at once, so the base OnEnable is skipped as well.
        if (!Application.isPlaying)
            return;

        gameObject.name = "Singleton Manager";

        // Initialising
        MenuManager manager = MenuManager.GetInstance();
        // The returned references go unused; each GetInstance call creates its singleton if it is
        // missing. Those built on SingletonBehaviour then parent themselves under this object.
        InputManager inputManager = InputManager.GetInstance();
        OnlineManager onlineManager = OnlineManager.GetInstance();
        SoundManager soundManager = SoundManager.GetInstance();
        SoundProxy soundProxy = SoundProxy.GetInstance();

        AddPurchaser();
        AddBadWordFilter();
        base.OnEnable();
    }

    private void AddPurchaser()
    {
        if (GameObject.FindObjectOfType<Purchaser>() == null)
        {
            GameObject prefab = new GameObject("Purchaser");
            prefab.transform.SetParent(transform);
            prefab.transform.Reset();
            prefab.AddComponent<Purchaser>();
        }
    }
    
    private void AddBadWordFilter()
    {
        if (GameObject.FindObjectOfType<BadWordManager>() == null)
        {
            // The prefab named "BWF" is loaded from Resources. The check above looks for its
            // BadWordManager so a second copy is not created.
            GameObject prefab = Instantiate(Resources.Load("BWF")) as GameObject;
            prefab.transform.SetParent(transform);
            prefab.transform.Reset();
        }
    }

    void OnValidate()
    {
        // Keeps the same object name in the editor whenever serialized values change.
        gameObject.name = "Singleton Manager";
    }
}
