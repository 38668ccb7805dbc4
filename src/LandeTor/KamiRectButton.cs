using UnityEngine;
using UnityEngine.EventSystems;

namespace LandeTor
{
	/// <summary>
	/// A button on a RectTransform that reports its index on click. Clicks arrive through the
	/// EventSystem; with ForceTouchInputs set, presses are also read from the pointer directly and
	/// hit-tested against the rect (OnButton), for when the EventSystem is not delivering them,
	/// such as while the on-screen keyboard is open.
	/// </summary>
	public class KamiRectButton : MonoBehaviour, IPointerClickHandler
	{
		public delegate void KamiButtonEvent(int index);
		public event KamiButtonEvent OnClick;

		public bool ForceTouchInputs;

		protected int _index;
		protected Camera _camera;
		protected RectTransform _rectTransform;

		private bool _inputsBlocked;
		private bool _forcedPress;
		private int _clickFrame = -1;

		public int Index { get { return _index; } }
		public bool InputsBlocked { get { return _inputsBlocked; } }

		protected virtual void Awake()
		{
			_rectTransform = GetComponent<RectTransform>();
		}

		public void Init(int index, Camera camera = null)
		{
			_index = index;

			if (camera != null)
			{
				_camera = camera;
			}
		}

		public void ToggleInputsBlocked(bool blocked)
		{
			_inputsBlocked = blocked;
			_forcedPress = false;
		}

		protected virtual Camera GetCamera()
		{
			return _camera;
		}

		/// <summary>
		/// True when the pointer is inside this button's rect. With no camera the rect is taken to
		/// be in screen space.
		/// </summary>
		protected virtual bool OnButton()
		{
			return RectContainsPointer(Vector2.one);
		}

		protected bool RectContainsPointer(Vector2 magnify)
		{
			if (_rectTransform == null)
			{
				_rectTransform = GetComponent<RectTransform>();
				if (_rectTransform == null)
				{
					return false;
				}
			}

			Vector3 point = Input.mousePosition;
			Camera touchCamera = GetCamera();
			if (touchCamera != null)
			{
				point = touchCamera.ScreenToWorldPoint(point);
			}

			Vector3 local = _rectTransform.InverseTransformPoint(point);
			Rect rect = _rectTransform.rect;
			Vector2 size = new Vector2(rect.width * magnify.x, rect.height * magnify.y);
			Rect hitRect = new Rect(rect.center - size * 0.5f, size);

			return hitRect.Contains(new Vector2(local.x, local.y));
		}

		protected virtual void Update()
		{
			if (!ForceTouchInputs || _inputsBlocked)
			{
				return;
			}

			if (Input.GetMouseButtonDown(0))
			{
				_forcedPress = OnButton();
			}
			else if (Input.GetMouseButtonUp(0))
			{
				bool clicked = _forcedPress && OnButton();
				_forcedPress = false;

				if (clicked)
				{
					Click();
				}
			}
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			Click();
		}

		protected virtual bool CanClick()
		{
			return !_inputsBlocked && isActiveAndEnabled;
		}

		protected void Click()
		{
			// A forced button can see one tap both ways in the same frame; it counts once.
			if (!CanClick() || _clickFrame == Time.frameCount)
			{
				return;
			}

			_clickFrame = Time.frameCount;

			if (OnClick != null)
			{
				OnClick(_index);
			}
		}

		protected virtual void OnDisable()
		{
			_forcedPress = false;
		}
	}
}
