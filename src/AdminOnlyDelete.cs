/*
 * Removes its whole GameObject during Awake unless the static admin flag is set.
 */
using UnityEngine;

public class AdminOnlyDelete : MonoBehaviour
{
    private void Awake()
    {
        if (!AdminSettings.GetIsAdmin())
        {
            Destroy(gameObject);
        }
    }
}
