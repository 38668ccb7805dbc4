/*
 * Adds Unity's event system components to its own GameObject and decides whether UI or Game input
 * is currently allowed, based on the overlay manager and any tutorial step being shown.
 * StateDidChange tells OnStateChange subscribers that something changed.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class InputManager : SingletonBehaviour<InputManager>
{
	public delegate void StateChangeHandler();
	public event StateChangeHandler OnStateChange;

	protected override void Awake()
	{
		gameObject.AddComponent<EventSystem>();
		gameObject.AddComponent<StandaloneInputModule>();

		base.Awake();
	}
	public void StateDidChange()
	{
		if (OnStateChange != null) {
			OnStateChange.Invoke();
		}
	}

	public bool InputAllowed(InputType type)
	{
		bool inputAllowed = true;

		// Any other InputType is always allowed. A blocking overlay denies UI and Game input.
		// While a tutorial step shows, the matching tutorial flag must also be true, so Game input
		// with GameInputAllowed false returns false.
		if (type == InputType.UI || type == InputType.Game) {
			if (SingletonPrefab<OverlayManager>.Instance != null && 
				SingletonPrefab<OverlayManager>.Instance.BlockedByOverlay()) {
				inputAllowed = false;
			}

			if (SingletonPrefab<Tutorial>.Instance != null && 
				SingletonPrefab<Tutorial>.Instance.ShowingStep) {
				if (type == InputType.UI && !SingletonPrefab<Tutorial>.Instance.UIInputAllowed) {
					inputAllowed = false;
				}
				if (type == InputType.Game && !SingletonPrefab<Tutorial>.Instance.GameInputAllowed) {
					inputAllowed = false;
				}
			}
		}
		return inputAllowed;
	}
}
