using UnityEngine;
using KamiModel;

/// <summary>
/// Holds no behavior; only attaching it to an object has an effect.
/// </summary>
public class LevelEditorView : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
