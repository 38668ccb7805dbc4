/*
 * Enables the assigned behaviour only while InputManager allows UI input. It subscribes on Awake,
 * applies the current state at once, and unsubscribes when destroyed.
 */
using UnityEngine;

public class UIInputChecker : MonoBehaviour
{
    [SerializeField]
    private MonoBehaviour _theBehaviour;

    private void Awake()
    {
        InputManager.Instance.OnStateChange += InputStateChange;
        // Called once directly so the starting state matches before any change event fires.
        InputStateChange();
    }

    public void OnDestroy()
    {
        // The null check covers InputManager already being gone during teardown.
        if (InputManager.Instance != null)
        {
            InputManager.Instance.OnStateChange -= InputStateChange;
        }
    }

    private void InputStateChange()
    {
        _theBehaviour.enabled = InputManager.Instance.InputAllowed(InputType.UI);
    }
}
