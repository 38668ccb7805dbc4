// Stand-in for UnityEngine.UI.CanvasScaler (settings and the canvas scale factor) and GraphicRaycaster.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode
        {
            ConstantPixelSize,
            ScaleWithScreenSize,
            ConstantPhysicalSize
        }

        public enum ScreenMatchMode
        {
            MatchWidthOrHeight,
            Expand,
            Shrink
        }

        public enum Unit
        {
            Centimeters,
            Millimeters,
            Inches,
            Points,
            Picas
        }

        float m_ScaleFactor = 1f;
        float m_MatchWidthOrHeight;

        public ScaleMode uiScaleMode { get; set; }
        public float referencePixelsPerUnit { get; set; } = 100f;
        public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);
        public ScreenMatchMode screenMatchMode { get; set; }
        public Unit physicalUnit { get; set; } = Unit.Points;
        public float fallbackScreenDPI { get; set; } = 96f;
        public float defaultSpriteDPI { get; set; } = 96f;
        public float dynamicPixelsPerUnit { get; set; } = 1f;

        public float scaleFactor
        {
            get { return m_ScaleFactor; }
            set { m_ScaleFactor = Mathf.Max(0.01f, value); }
        }

        public float matchWidthOrHeight
        {
            get { return m_MatchWidthOrHeight; }
            set { m_MatchWidthOrHeight = Mathf.Clamp01(value); }
        }

        // The factor the canvas is scaled by under the current mode and screen size.
        public float GetCanvasScaleFactor()
        {
            if (uiScaleMode != ScaleMode.ScaleWithScreenSize)
            {
                return m_ScaleFactor;
            }
            Vector2 screen = new Vector2(Screen.width, Screen.height);
            switch (screenMatchMode)
            {
                case ScreenMatchMode.Expand:
                    return Mathf.Min(screen.x / referenceResolution.x, screen.y / referenceResolution.y);
                case ScreenMatchMode.Shrink:
                    return Mathf.Max(screen.x / referenceResolution.x, screen.y / referenceResolution.y);
                default:
                    float logWidth = Mathf.Log(screen.x / referenceResolution.x, 2f);
                    float logHeight = Mathf.Log(screen.y / referenceResolution.y, 2f);
                    return Mathf.Pow(2f, Mathf.Lerp(logWidth, logHeight, m_MatchWidthOrHeight));
            }
        }

        protected virtual void Handle()
        {
            Canvas canvas = GetComponent<Canvas>();
            if (canvas != null && canvas.isRootCanvas)
            {
                canvas.scaleFactor = GetCanvasScaleFactor();
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            Handle();
        }

        protected virtual void Update()
        {
            Handle();
        }
    }

    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        public enum BlockingObjects
        {
            None,
            TwoD,
            ThreeD,
            All
        }

        public bool ignoreReversedGraphics { get; set; } = true;

        public BlockingObjects blockingObjects { get; set; }
    }
}
