using UnityEngine;

namespace LandeTor
{
	/// <summary>
	/// An info bar button that steps through a fixed number of states (for endless levels: 0 off,
	/// 1 normal, 2 difficult). A press asks for the next state, wrapping back to 0; the shown state
	/// changes only through SetState.
	/// </summary>
	public class InfoBarMultiPressButton : KamiRectButton
	{
		public delegate void StateEvent(int state);
		public event StateEvent EventStateChanged;

		[SerializeField] private int _stateCount = 3;
		[SerializeField] private GameObject[] _stateObjects;

		public int State { get; private set; }

		public void Init(Camera camera)
		{
			Init(0, camera);
		}

		protected virtual void OnEnable()
		{
			OnClick += HandleClick;
		}

		protected override void OnDisable()
		{
			OnClick -= HandleClick;
			base.OnDisable();
		}

		public void SetState(int state)
		{
			State = Mathf.Clamp(state, 0, Mathf.Max(0, _stateCount - 1));

			if (_stateObjects != null)
			{
				for (int i = 0; i < _stateObjects.Length; i++)
				{
					if (_stateObjects[i] != null)
					{
						_stateObjects[i].SetActive(i == State);
					}
				}
			}
		}

		private void HandleClick(int index)
		{
			if (EventStateChanged != null)
			{
				EventStateChanged((State + 1) % Mathf.Max(1, _stateCount));
			}
		}
	}
}
