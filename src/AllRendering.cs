using UnityEngine;
using DG.Tweening;
using System;

/// <summary>
/// Consolidator / navigator for all global renderers
/// </summary>
public class AllRendering : MonoBehaviour
{
    public Camera PuzzleCamera;

    public Camera MenuCamera;

    /// <summary>
    /// Exactly one of the two rigs is active, chosen by RefreshQuality.
    /// </summary>
    public GameObject LightingHQ; // Reference to the high quality lighting rig
    public GameObject LightingLQ; // Reference to the low quality lighting rig

    // Logic for selective dimming / power saving
    public float fov = 80;
    private PuzzleBackgroundStandard _background;
    private Color _backgroundColor;

    // Object for holding secret animation levels of things
    private Transform _SecretMover;

    void Awake()
    {
        // A hidden child transform whose local X holds the current fade value, so DOTween can
        // animate it as a position.
        GameObject obj = new GameObject("_anim");
        _SecretMover = obj.transform;
        _SecretMover.parent = transform;
        _SecretMover.localPosition = Vector3.zero;

        PuzzleCamera.fieldOfView = fov;

        // Vertical size in world units that the camera must frame exactly.
        float yUnits = 204.8f;

        // fov = 2 arctan (frustum height / 2 / near plane distance)
        // worldHeight = frustrumHeight/2 / distance
        // distance = worldHeight/2/tan(fov/2)

        float distance = yUnits * 0.5f / Mathf.Tan(PuzzleCamera.fieldOfView * 0.5f * Mathf.Deg2Rad);
        // With fov 80, distance = 102.4 / tan(40°) ≈ 122.0, so the camera sits about 122 units
        // back.
        PuzzleCamera.transform.localPosition = new Vector3(0, 0, -distance);
    }

    public static void CheckBatteryLevel()
    {
    }

    void Start()
    {
        _background = PuzzleCamera.GetComponentInChildren<PuzzleBackgroundStandard>();
        RefreshQuality();
    }

    // Whether we use fancy lighting, or stick with the efficiency of lighting_LQ (just ambient)
    public void RefreshQuality()
    {
        // Low power mode keeps only ambient lighting.
        if (SaveLoadManager.Instance.GetLowPowerMode())
        {
            if (LightingHQ != null) LightingHQ.SetActive(false);
            if (LightingLQ != null) LightingLQ.SetActive(true);
        }
        else
        {
            if (LightingHQ != null) LightingHQ.SetActive(true);
            if (LightingLQ != null) LightingLQ.SetActive(false);
        }
    }


    public void FadeTo(float fade, float duration, float delay = 0)
    {
        // Any previous fade is killed without completing, so the new tween starts from the current
        // value.
        _SecretMover.DOKill(false);
        _SecretMover.DOLocalMoveX(fade, duration).SetEase(Ease.InOutQuad).SetDelay(delay);
    }

    void Update()
    {
        // Copies the tweened value to the background each frame; the background is only found in
        // Start.
        if (_background != null)
            _background.Alpha = _SecretMover.localPosition.x;
    }

    public void SetMenuActive(bool value)
    {
        MenuCamera.enabled = value;
    }
}
