// Stand-in for UnityEngine.UI.CanvasScaler: settings and the canvas scale factor.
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

        float m_ScaleFactor = 1f;
        float m_MatchWidthOrHeight;

        public ScaleMode uiScaleMode { get; set; }
        public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);
        public ScreenMatchMode screenMatchMode { get; set; }
        public float dynamicPixelsPerUnit { get; set; } = 1f;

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
}
