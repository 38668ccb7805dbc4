/*
 * Builds a score badge at runtime: a hexagon "paper" mesh under this object and a gold sticker
 * quad that is shown only for the Perfect style. Nothing is built until the first SetStyle call,
 * which runs Generate once; the materials picked then are kept for the icon's life. Each frame the
 * combined alpha of the nearest CanvasGroup and the next one above it is pushed into both
 * materials' _Alpha, so the 3D meshes fade with the surrounding UI.
 */
using UnityEngine;

public class ScoreIcon : MonoBehaviour
{
    /// Configurables
    float _scaleGlobal = 10.0f;
    Color _color = HexToColor.ToColor("B58E5F");
    /// -------

    int _Layer;

    /// <summary>
    /// Both are new copies of loaded assets, so setting _Alpha on them changes only this icon.
    /// </summary>
    Material _WrapMaterial;
    Material _PerfectMaterial;

    int ID_Alpha;
    CanvasGroup _canvasGroup1;
    CanvasGroup _canvasGroup2;
    /// <summary>
    /// Starts at 0, so a group alpha of exactly 0 on the first UpdateAlpha is never written and the
    /// materials keep their asset value.
    /// </summary>
    float _lastAlpha;

    MeshRenderer _PaperRenderer;
    MeshRenderer _StickerRenderer;

    /// <summary>
    /// Read only inside Generate, so it only matters on the SetStyle call that first builds the
    /// icon.
    /// </summary>
    bool _loadInFront;
    bool Generated;

    void Generate ()
    {
        if (Generated)
            return;

        Generated = true;

        ID_Alpha = Shader.PropertyToID("_Alpha");
        _Layer = LayerMask.NameToLayer("LevelSelectUI");

        gameObject.layer = _Layer;
        // Front rendering takes priority over low power mode; the prelit paper is used only when
        // not loading in front.
        if (_loadInFront)
        {
            _WrapMaterial = new Material(Resources.Load<Material>("Materials/ScorePaperFront"));
        }
        else if (SaveLoadManager.Instance.GetLowPowerMode())
        {
            _WrapMaterial = new Material(Resources.Load<Material>("Materials/ScorePaperPrelit"));
        }
        else
        {
            _WrapMaterial = new Material(Resources.Load<Material>("Materials/ScorePaper"));
        }
        _PerfectMaterial = new Material(Resources.Load<Material>(_loadInFront ? "Materials/StickerGold_FlatFront" : "Materials/StickerGold_Flat"));
        

        GenerateQuad();
        GenerateSticker();

        // Must run after the meshes exist but before UpdateAlpha, which does nothing while
        // _canvasGroup1 is null.
        _FindParentCanvasGroup1(transform);

        UpdateAlpha();

        // This nested SetStyle resets _loadInFront to false and returns early from Generate; the
        // outer SetStyle then applies the style that was actually requested.
        SetStyle(ScoreIconStyle.None);
    }

    void _FindParentCanvasGroup1(Transform t)
    {
        // The search for the first group starts at this object itself, not its parent.
        _canvasGroup1 = t.GetComponent<CanvasGroup>();
        if (_canvasGroup1 == null)
        {
            _FindParentCanvasGroup1(t.parent);
        }
        else
        {
            // The second search starts above the first match, so the two groups are always on
            // different transforms.
            _FindParentCanvasGroup2(t.parent);
        }
    }

    void _FindParentCanvasGroup2(Transform t)
    {
        _canvasGroup2 = t.GetComponent<CanvasGroup>();
        if (_canvasGroup2 == null)
        {
            _FindParentCanvasGroup2(t.parent);
        }
    }

    public Vector3 GetLandScale()
    {
        // Measures the world length of this object's local x axis times _scaleGlobal. For example,
        // a uniform world scale of 0.075 with no rotation gives 0.75, which the division below
        // turns into 1.0.
        Vector3 localScale = transform.TransformVector(new Vector3(_scaleGlobal, 0, 0));
        float localScaleFactor = localScale.magnitude;
        localScaleFactor /= 0.75f;
        return new Vector3(localScaleFactor, localScaleFactor, localScaleFactor);
    }

    public Vector3 GetLandPos()
    {
        return transform.position;
    }

    void GenerateSticker ()
    {
        GameObject wrap = new GameObject("Sticker");
        wrap.layer = _Layer;
        Transform wrapTransform = wrap.transform;
        wrapTransform.parent = transform;
        wrapTransform.localPosition = Vector3.zero;

        Vector3[] vertices = new Vector3[4];
        vertices[0] = new Vector3(-1, -1, 0);
        vertices[1] = new Vector3(1, -1, 0);
        vertices[2] = new Vector3(1, 1, 0);
        vertices[3] = new Vector3(-1, 1, 0);

        // Two triangles over the square made by vertices 0..3, sharing the 0-2 diagonal.
        int[] triangles = new int[6];
        triangles[0] = 2;
        triangles[1] = 1;
        triangles[2] = 0;
        triangles[3] = 3;
        triangles[4] = 2;
        triangles[5] = 0;

        Vector2[] uvs = new Vector2[4];
        uvs[0] = new Vector2(0, 0);
        uvs[1] = new Vector2(1, 0);
        uvs[2] = new Vector2(1, 1);
        uvs[3] = new Vector2(0, 1);

        Vector3[] normals = new Vector3[4];
        normals[0] = new Vector3(0, 0, -1);
        normals[1] = new Vector3(0, 0, -1);
        normals[2] = new Vector3(0, 0, -1);
        normals[3] = new Vector3(0, 0, -1);

        Mesh mesh = new Mesh();
        mesh.vertices = vertices;
        mesh.triangles = triangles;
        mesh.uv = uvs;
        mesh.normals = normals;

        GameObject mesh_go = new GameObject("Mesh");
        mesh_go.layer = _Layer;
        Transform meshTransform = mesh_go.transform;
        meshTransform.parent = wrapTransform;
        meshTransform.localPosition = Vector3.zero;
        meshTransform.localRotation = Quaternion.identity;
        meshTransform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

        MeshFilter meshFilter = mesh_go.AddComponent<MeshFilter>();
        meshFilter.mesh = mesh;

        MeshRenderer meshRenderer = mesh_go.AddComponent<MeshRenderer>();
        meshRenderer.sharedMaterial = _PerfectMaterial ;

        _StickerRenderer = meshRenderer;

        // The quad spans -1..1, so a scale of 70 makes the sticker 140 local units wide, then it
        // is tilted 30 degrees about z.
        float scale = _scaleGlobal * 7;
        wrapTransform.localScale = new Vector3(scale, scale, scale);
        wrapTransform.localRotation = Quaternion.Euler(new Vector3(0, 0, 30));
    }

    void GenerateQuad ()
    {
        MeshRenderer meshRenderer = MeshHelper.GenerateHexagon(transform, _Layer, _color, _scaleGlobal);
        meshRenderer.sharedMaterial = _WrapMaterial;
        _PaperRenderer = meshRenderer;
    }

    void Update ()
    {
        UpdateAlpha();
    }

    void UpdateAlpha ()
    {
        if (_canvasGroup1 != null)
        {
            // The parent group is ignored when there is none or the first group sets
            // ignoreParentGroups; for example, alphas 0.5 and 0.8 give 0.4.
            float newAlpha = (_canvasGroup2 == null || _canvasGroup1.ignoreParentGroups) ? _canvasGroup1.alpha : (_canvasGroup1.alpha * _canvasGroup2.alpha);

            // Writes the materials only when the value changes, not every frame.
            if (_lastAlpha != newAlpha)
            {
                _lastAlpha = newAlpha;
                _WrapMaterial.SetFloat(ID_Alpha, _lastAlpha);
                _PerfectMaterial.SetFloat(ID_Alpha, _lastAlpha);
            }
        }
    }

    public void SetStyle(ScoreIconStyle style, int moves = 1, bool loadInFront = false)
    {
        _loadInFront = loadInFront;
        Generate();

        // Hidden and None both turn off the paper and the sticker.
        if (style == ScoreIconStyle.Hidden)
        {
            _PaperRenderer.enabled = false;
            _StickerRenderer.enabled = false;
        }
        else if (style == ScoreIconStyle.None)
        {
            _PaperRenderer.enabled = false;
            _StickerRenderer.enabled = false;
        }
        else
        {
            _PaperRenderer.enabled = true;
            _StickerRenderer.enabled = style == ScoreIconStyle.Perfect;

            switch (style)
            {
                case ScoreIconStyle.Perfect:
                    _StickerRenderer.sharedMaterial = _PerfectMaterial;
                    break;
            }
        }
    }

    public void SetCloserShaderOrder ()
    {
        // Reading .material gives this renderer its own instance; the copy with queue 3000 also
        // replaces _WrapMaterial so later alpha updates reach the material that is drawn. Generate
        // must have run first, or _PaperRenderer is null.
        Material reuseMaterial = new Material(_PaperRenderer.material);
        reuseMaterial.renderQueue = 3000;
        _PaperRenderer.material = reuseMaterial;
        _WrapMaterial = reuseMaterial;
    }
}
