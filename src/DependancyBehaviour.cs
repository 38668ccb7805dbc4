/*
 * Counts holders of this component; Release destroys it once the count drops to zero or below.
 */
using UnityEngine;

public class DependancyBehaviour : MonoBehaviour
{
    private int _retainCount;

    public void Retain()
    {
        _retainCount++;
    }

    public void Release()
    {
        _retainCount--;
        if(_retainCount <= 0)
        {
            Destroy(this);
        }
    }
}
