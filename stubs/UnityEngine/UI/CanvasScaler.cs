// Stand-in for UnityEngine.UI.CanvasScaler: the pixels per unit that dynamically made text is rendered at.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        public float dynamicPixelsPerUnit { get; set; } = 1f;
    }
}
