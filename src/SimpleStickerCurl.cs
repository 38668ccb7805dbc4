/*
 * Pushes five curl parameters into the shared materials of the first MeshRenderer found in this
 * object or its children, every frame and in the editor too. Shader property IDs and the material
 * array are cached, and both caches are cleared on Awake and OnValidate so that the next Update
 * resolves them again.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SimpleStickerCurl : MonoBehaviour
{

    public float Radius1 = 1;
    public float Start1;
    public float Radius2 = 1;
    public float Start2;
    public float ZeroMiddle;

    Material[] _materials;
    int ID_Radius1 = -1;
    int ID_AffectedStart1 = -1;
    int ID_Radius2 = -1;
    int ID_AffectedStart2 = -1;
    int ID_ZeroMiddle = -1;

    void Awake()
    {
        ID_Radius1 = -1;
        ID_AffectedStart1 = -1;
        ID_Radius2 = -1;
        ID_AffectedStart2 = -1;
        ID_ZeroMiddle = -1;
        _materials = null;
    }

    /// <summary>
    /// Clearing the caches after an Inspector edit makes the next Update look up the renderer and
    /// property IDs again.
    /// </summary>
    void OnValidate()
    {
        ID_Radius1 = -1;
        ID_AffectedStart1 = -1;
        ID_Radius2 = -1;
        ID_AffectedStart2 = -1;
        ID_ZeroMiddle = -1;
        _materials = null;
    }

    void Update()
    {
        // All five IDs are resolved together, so checking the first four also covers
        // ID_ZeroMiddle.
        if (ID_Radius1 == -1 || ID_AffectedStart1 == -1 || ID_Radius2 == -1 || ID_AffectedStart2 == -1)
        {
            ID_Radius1 = Shader.PropertyToID("_Radius1");
            ID_AffectedStart1 = Shader.PropertyToID("_AffectedStart1");
            ID_Radius2 = Shader.PropertyToID("_Radius2");
            ID_AffectedStart2 = Shader.PropertyToID("_AffectedStart2");
            ID_ZeroMiddle = Shader.PropertyToID("_ZeroMiddle");
        }

        if (_materials == null || _materials.Length == 0)
        {
            var renderer = gameObject.GetComponentInChildren<MeshRenderer>();

            // These are shared materials, so the values below change every renderer that uses the
            // same material assets.
            _materials = renderer.sharedMaterials;
        }

        for (int i = 0, count = _materials.Length; i < count; ++i)
        {
            _materials[i].SetFloat(ID_Radius1, Radius1);
            _materials[i].SetFloat(ID_AffectedStart1, Start1);
            _materials[i].SetFloat(ID_Radius2, Radius2);
            _materials[i].SetFloat(ID_AffectedStart2, Start2);
            _materials[i].SetFloat(ID_ZeroMiddle, ZeroMiddle);
        }
    }
}
