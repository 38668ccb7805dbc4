using UnityEngine;
using KamiModel;

/// <summary>
/// A hexagon that mimics the visual appearance of the puzzle background.
/// 
/// This component is used when the hexagon needs to be lifted off the
/// background, such as when it rolls off the bottom of the screen.
/// </summary>
public class FinalWrap: MonoBehaviour
{
    /// <summary>
    /// Each triangle is grown by 10% (the 1.1 lerp factor below) so neighbors overlap and no seams
    /// show.
    /// </summary>
    public const float EDGE_EXTEND = 0.1f;

    // Containers for making animation possible.
    private Transform[] _TriangleSegments;
    private Transform[] _TriangleMeshes;

    // The actual data representation of the hex we use for animation.
    private Transition[] _Transitions;

    private Color _color = HexToColor.ToColor("B58E5F");    
    private Material _WrapMaterial;

    private int _Layer;
    private bool _Animating;
    private PerfectSticker _perfectSticker;

    void Awake ()
    {
        // Puts the hexagon on the same layer as puzzle tiles so the same camera draws it.
        _Layer = LayerMask.NameToLayer("PuzzleTiles");
        gameObject.layer = _Layer;

        // We use a low power supporting material if necessary.
        if (SaveLoadManager.Instance.GetLowPowerMode())
            _WrapMaterial = Resources.Load<Material>("Materials/FinalWrapPaperPrelit");
        else
            _WrapMaterial = Resources.Load<Material>("Materials/FinalWrapPaper");

        // For each segment, generate a triangle.
        _TriangleSegments = new Transform[6];
        _TriangleMeshes = new Transform[6];
        _Transitions = new Transition[6];
        for (int x = 0; x < 6; x++)
        {
            GenerateTriangle(x);
        }

        // The sticker sits at the hex center, scaled down to fit, and starts hidden.
        GameObject template = Resources.Load<GameObject>("UI/PerfectSticker");
        GameObject copy = Instantiate(template);
        copy.transform.parent = transform;
        copy.transform.localPosition = Vector3.zero;
        copy.transform.localRotation = Quaternion.identity;
        float scale = .14f;
        copy.transform.localScale = new Vector3(scale, scale, scale);
        _perfectSticker = copy.GetComponent<PerfectSticker>();
        _perfectSticker.Hide();
    }

    void GenerateTriangle(int segment)
    {
        GameObject segmentObject = new GameObject("Triangle " + segment);
        segmentObject.layer = _Layer;
        Transform trans = segmentObject.transform;
        trans.parent = transform;
        // Six segments rotated 60 degrees apart; each position is the outer midpoint of a hex of
        // radius 1.
        switch (segment)
        {
            case 0:
                trans.localRotation = Quaternion.AngleAxis(240, Vector3.forward);
                trans.localPosition = new Vector3(0, 1);
                break;
            case 1:
                trans.localRotation = Quaternion.AngleAxis(180, Vector3.forward);
                trans.localPosition = new Vector3(TriangleUtils.EQ_TRI_HEIGHT, 0.5f);
                break;
            case 2:
                trans.localRotation = Quaternion.AngleAxis(120, Vector3.forward);
                trans.localPosition = new Vector3(TriangleUtils.EQ_TRI_HEIGHT, -0.5f);
                break;
            case 3:
                trans.localRotation = Quaternion.AngleAxis(60, Vector3.forward);
                trans.localPosition = new Vector3(0, -1);
                break;
            case 4:
                trans.localRotation = Quaternion.AngleAxis(0, Vector3.forward);
                trans.localPosition = new Vector3(-TriangleUtils.EQ_TRI_HEIGHT, -0.5f);
                break;
            default:
                trans.localRotation = Quaternion.AngleAxis(300, Vector3.forward);
                trans.localPosition = new Vector3(-TriangleUtils.EQ_TRI_HEIGHT, 0.5f);
                break;
        }
        Vector3 bottomVert = new Vector3();
        Vector3 leftVert   = new Vector3(0, 1, 0);
        Vector3 rightVert  = new Vector3(TriangleUtils.EQ_TRI_HEIGHT, 0.5f, 0);

        // Pushes the bottom and left corners 10% away from the right corner, which stays fixed as
        // the pivot.
        bottomVert = Vector3.LerpUnclamped(rightVert, bottomVert, 1.1f);
        leftVert = Vector3.LerpUnclamped(rightVert, leftVert, 1.1f);

        Vector3[] verts = new Vector3[3];
        verts[0] = bottomVert;
        verts[1] = leftVert;
        verts[2] = rightVert;
        int[] tris = new int[3];
        tris[0] = 0;
        tris[1] = 1;
        tris[2] = 2;
        // Corners are moved into hex space only to compute UVs; the mesh vertices stay in segment
        // space.
        bottomVert = trans.localRotation * bottomVert;
        bottomVert += trans.localPosition;
        leftVert = trans.localRotation * leftVert;
        leftVert += trans.localPosition;
        rightVert = trans.localRotation * rightVert;
        rightVert += trans.localPosition;

        Vector3 normalNormal = new Vector3(0, -1, 0);
        // The tangent is a fixed hex-space direction expressed in this segment's space, so
        // lighting is consistent across segments.
        normalNormal = Quaternion.Inverse(trans.localRotation) * normalNormal;
        Vector4 normalTangent = new Vector4(normalNormal.x, normalNormal.y, normalNormal.z, 1);
        
        Vector2[] uvs = new Vector2[3];
        // UVs are hex-space positions, so all six triangles sample one continuous texture.
        uvs[0] = new Vector2(bottomVert.x, bottomVert.y);
        uvs[1] = new Vector2(leftVert.x, leftVert.y);
        uvs[2] = new Vector2(rightVert.x, rightVert.y);

        Color[] cols = new Color[3];
        Vector3[] norms = new Vector3[3];
        Vector4[] tangs = new Vector4[3];

        for (int i = 0; i < 3; i++)
        {
            cols[i] = _color;
            norms[i] = new Vector3(0, 0, -1);
            tangs[i] = normalTangent;
        }

        Mesh m = new Mesh();
        m.vertices = verts;
        m.triangles = tris;
        m.uv = uvs;
        m.colors = cols;
        m.normals = norms;
        m.tangents = tangs;

        GameObject tileObject = new GameObject("Mesh");
        tileObject.layer = _Layer;
        Transform otherTrans = tileObject.transform;
        // The mesh sits under a separate child so it can flip about Y without disturbing the
        // segment placement.
        otherTrans.parent = segmentObject.transform;
        otherTrans.localPosition = new Vector3();
        otherTrans.localRotation = Quaternion.identity;
        MeshFilter filter = tileObject.AddComponent<MeshFilter>();
        filter.mesh = m;
        MeshRenderer r = tileObject.AddComponent<MeshRenderer>();
        r.sharedMaterial = _WrapMaterial;

        _TriangleSegments[segment] = trans;
        _TriangleMeshes[segment] = otherTrans;
    }

    /// <summary>
    /// Called when fading in; resets the visibility of everything.
    /// </summary>
    public void AnimBegin()
    {
        // Resets to a hidden state with no active transitions.
        AnimEnd(false);
    }

    public void StickerAnimate(ScoreIconStyle iconStyle)
    {
        _perfectSticker.Animate(iconStyle);
    }

    public void StickerShow()
    {
        _perfectSticker.Show();
    }

    /// <summary>
    /// Signal to show a segment that has been received by the hexagon.
    /// Generally this is driven by the parent HexWrap.
    /// </summary>
    public void AnimSegment(Transition transition)
    {
        // Slots outside 0-5, including -1 from PositionIsInHex, are ignored.
        int segmentNumber = transition.PositionInHex;
        if (segmentNumber < 0 || segmentNumber >= 6)
            return;

        _Animating = true;
        _TriangleSegments[segmentNumber].gameObject.SetActive(true);
        _Transitions[segmentNumber] = transition;
    }

    /// <summary>
    /// Signal that the hexagon is no longer animating; keep it at the specified visibility.s
    /// </summary>
    public void AnimEnd(bool show)
    {
        _Animating = false;
        for (int i = 0; i < 6; i++)
        {
            _Transitions[i] = null;
            // Meshes are reset flat so a later show starts unflipped.
            _TriangleSegments[i].gameObject.SetActive(show);
            _TriangleMeshes[i].localRotation = Quaternion.identity;
        }
        _perfectSticker.Hide();
    }

    public void Update()
    {
        // Used for the 3d flip effect; shouldn't be run when in regular wrap mode for performance reasons.
        if (!_Animating)
            return;

        // Otherwise, apply transitions to the each respective triangle.
        for (int i = 0; i < 6; i++)
        {
            Transition t = _Transitions[i];
            if (t == null) continue;
            // Percentage 0 gives a 180° flip (face away), 1 gives flat; values are clamped to that
            // range.
            _TriangleMeshes[i].localRotation = Quaternion.AngleAxis(180 * (1 - Mathf.Clamp01(t.Percentage)), Vector3.up);
        }
    }
}
