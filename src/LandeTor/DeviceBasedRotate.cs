/*
 * On wake, sets local rotation to one angle about a single chosen local axis, with the phone or
 * wide angle picked by layout; VectorForAxis turns the serialized axis choice into a unit vector.
 */
using UnityEngine;

namespace LandeTor
{
    public class DeviceBasedRotate : MonoBehaviour
    {
        [SerializeField]
        private float _phoneRotation;
        [SerializeField]
        private float _wideRotation;
        [SerializeField]
        private Axis _axis = Axis.Z;
        
        private enum Axis
        {
            X,
            Y,
            Z
        }

        void Awake()
        {		
		    transform.localRotation = Quaternion.AngleAxis(PuzzleLayout.Wide() ? _wideRotation : _phoneRotation, VectorForAxis());
        }
        
        private Vector3 VectorForAxis()
        {        
            switch (_axis)
            {
                case Axis.X:
                    return Vector3.right;
                case Axis.Y:
                    return Vector3.up;
                // Z and any other value map to forward; Quaternion.AngleAxis takes the angle in
                // degrees.
                default:
                    return Vector3.forward;
            }
        }
    }
}
