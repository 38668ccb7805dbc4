using UnityEngine;
// ReSharper disable once CheckNamespace

namespace Vuforia
{
    /// <summary>
    /// RequireComponent makes Unity add a Camera when this is attached, and it stops the Camera
    /// being removed while this component stays.
    /// </summary>
    [RequireComponent(typeof(Camera))]
    public class VideoBackgroundBehaviour : VideoBackgroundAbstractBehaviour
    {
    }
}
