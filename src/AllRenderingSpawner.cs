using UnityEngine;

/// <summary>
/// Spawns the all rendering object if it hasn't already been spawned.
/// </summary>
public class AllRenderingSpawner : MonoBehaviour
{
	// Use this for initialization
	void Awake ()
	{
        // Only one rig survives scene loads; later spawners reuse it.
        AllRendering existing = GameObject.FindObjectOfType<AllRendering>();

        if (existing == null)
        {
            GameObject template = Resources.Load<GameObject>("AllRendering");
            GameObject allRendering = GameObject.Instantiate(template);
            GameObject.DontDestroyOnLoad(allRendering);
        }

        // Ambient settings are applied in every scene, even when the rig already exists.
        AmbientForcer forcer = gameObject.AddComponent<AmbientForcer>();
        forcer.AmbientLight = HexToColor.ToColor("878787FF");
        forcer.AmbientIntensity = 1;
        forcer.Apply();
	}
}
