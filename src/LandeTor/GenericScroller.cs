using UnityEngine;
using DG.Tweening;

namespace LandeTor
{
	/// <summary>
	/// Scrolls a row of pages, gap apart, by moving one transform along x with the pointer, and
	/// snaps to a page on release. Page p sits at origin - p * gap (origin + p * gap once the
	/// direction is inverted). PageFocusChanged reports the page nearest the centre whenever it
	/// changes; EventSwipeComplete reports the page the scroller came to rest on.
	/// </summary>
	public class GenericScroller : MonoBehaviour
	{
		public delegate void ScrollEvent(int page);
		public event ScrollEvent PageFocusChanged;
		public event ScrollEvent EventSwipeComplete;

		private const float SNAP_DURATION = 0.3f;
		private const float DRAG_THRESHOLD = 0.02f;	// share of the screen width
		private const float FLICK_SPEED = 0.8f;		// screen widths per second
		private const float ELASTIC_LIMIT = 0.3f;	// share of a gap past either end
		private const float CENTRE_TOLERANCE = 0.01f;	// share of a gap

		/// <summary>
		/// When set, every swipe past the drag threshold turns exactly one page, however far or
		/// fast it went. Otherwise the nearest page wins, or the next one for a flick.
		/// </summary>
		public bool FlipSwipe;

		protected Transform _scrollable;
		protected float _gap;
		protected int _pageCount;
		protected float _direction = 1f;
		protected float _originX;
		protected bool _elastic;
		protected bool _inputsBlocked;

		private bool _pressed;
		private float _pressX;
		private float _dragStartX;
		private int _pressPage;
		private float _lastPointerX;
		private float _pointerSpeed;
		private float _unitsPerPixel;
		private int _targetPage;
		private Tween _snapTween;

		public bool Initialised { get; private set; }
		public bool Dragging { get; private set; }
		public bool Cycling { get; private set; }
		public int CurrentPage { get; private set; }
		public int PageCount { get { return _pageCount; } }
		public float Gap { get { return _gap; } }
		public bool InputsBlocked { get { return _inputsBlocked; } }

		/// <summary>
		/// elastic lets a drag run a little past the first and last pages before it stops.
		/// </summary>
		public void Init(Transform scrollable, float gap, int pageCount, bool elastic = false)
		{
			_scrollable = scrollable;
			_gap = Mathf.Approximately(gap, 0f) ? 1f : gap;
			_pageCount = Mathf.Max(0, pageCount);
			_elastic = elastic;
			_originX = scrollable.localPosition.x;
			CurrentPage = 0;
			_targetPage = 0;
			Initialised = true;
		}

		/// <summary>
		/// Later pages lie to the left instead of the right. The scroller stays on its page.
		/// </summary>
		public void InvertDirection()
		{
			_direction = -_direction;
			if (Initialised)
			{
				SetX(PageToX(CurrentPage));
			}
		}

		public virtual void SetPageCount(int pageCount)
		{
			_pageCount = Mathf.Max(0, pageCount);

			if (_pageCount > 0 && CurrentPage > _pageCount - 1)
			{
				MoveToPage(_pageCount - 1);
			}
		}

		/// <summary>
		/// Jumps to the page without animating. The focus change is reported; no swipe completes.
		/// </summary>
		public virtual void SetStartPage(int page)
		{
			KillSnap();
			page = ClampPage(page);
			_targetPage = page;
			SetX(PageToX(page));
			SetCurrentPage(page, true);
		}

		/// <summary>
		/// Animates to the page and reports the swipe complete when it arrives.
		/// </summary>
		public virtual void MoveToPage(int page)
		{
			if (!Initialised)
			{
				return;
			}

			page = ClampPage(page);
			_targetPage = page;
			KillSnap();

			Cycling = true;
			_snapTween = _scrollable.DOLocalMoveX(PageToX(page), SNAP_DURATION).SetEase(Ease.OutCubic).OnComplete(SnapComplete);
		}

		public void NextPage()
		{
			MoveToPage(_targetPage + 1);
		}

		public void PreviousPage()
		{
			MoveToPage(_targetPage - 1);
		}

		/// <summary>
		/// Turns on to the next page whatever the input state, as when a page has just been
		/// completed.
		/// </summary>
		public void ForceCycle()
		{
			CancelDrag();
			MoveToPage(CurrentPage + 1);
		}

		public void ToggleInputsBlocked(bool blocked)
		{
			_inputsBlocked = blocked;

			if (blocked && (_pressed || Dragging))
			{
				// A drag in progress is let go and settles on the nearest page.
				bool wasDragging = Dragging;
				CancelDrag();
				if (wasDragging)
				{
					MoveToPage(Mathf.RoundToInt(XToPage(GetX())));
				}
			}
		}

		/// <summary>
		/// True while the scrollable is not resting on its current page.
		/// </summary>
		public bool OffCentre()
		{
			if (!Initialised)
			{
				return false;
			}
			return Mathf.Abs(GetX() - PageToX(CurrentPage)) > Mathf.Abs(_gap) * CENTRE_TOLERANCE;
		}

		/// <summary>
		/// The local x of the scrollable that puts the page in the centre.
		/// </summary>
		public float PageToX(int page)
		{
			return _originX - _direction * page * _gap;
		}

		protected float XToPage(float x)
		{
			return (_originX - x) / (_direction * _gap);
		}

		protected virtual void Update()
		{
			if (!Initialised || _scrollable == null)
			{
				return;
			}

			UpdateInput();

			if (Dragging || Cycling)
			{
				int nearest = ClampPage(Mathf.RoundToInt(XToPage(GetX())));
				SetCurrentPage(nearest, false);
			}
		}

		private void UpdateInput()
		{
			if (_inputsBlocked)
			{
				return;
			}

			float pointerX = Input.mousePosition.x;

			if (Input.GetMouseButtonDown(0))
			{
				if (!ColliderButton.ScrollBlockedThisFrame && AbstractSingleton<InputManager>.Instance.InputAllowed(InputType.UI))
				{
					_pressed = true;
					_pressX = pointerX;
					_lastPointerX = pointerX;
					_pointerSpeed = 0f;
					_pressPage = CurrentPage;
					_unitsPerPixel = UnitsPerPixel();
				}
				return;
			}

			if (!_pressed)
			{
				return;
			}

			if (Input.GetMouseButton(0))
			{
				float dx = pointerX - _pressX;

				if (!Dragging && Mathf.Abs(dx) > Screen.width * DRAG_THRESHOLD)
				{
					Dragging = true;
					KillSnap();
					_dragStartX = GetX();
					_pressX = pointerX;
					dx = 0f;
				}

				if (Dragging)
				{
					if (Time.deltaTime > 0f)
					{
						_pointerSpeed = (pointerX - _lastPointerX) / Time.deltaTime;
					}
					SetX(ClampDragX(_dragStartX + dx * _unitsPerPixel));
				}

				_lastPointerX = pointerX;
				return;
			}

			// Released.
			bool dragged = Dragging;
			float totalDx = pointerX - _pressX;
			CancelDrag();

			if (dragged)
			{
				MoveToPage(ReleasePage(totalDx));
			}
		}

		private int ReleasePage(float dx)
		{
			// Pointer moving left moves the content left, which shows the next page when the
			// direction is normal.
			int step = (dx * _unitsPerPixel) < 0f ? 1 : -1;
			step = _direction > 0f ? step : -step;

			if (FlipSwipe)
			{
				return ClampPage(_pressPage + step);
			}

			float pagePos = XToPage(GetX());
			if (Mathf.Abs(_pointerSpeed) > Screen.width * FLICK_SPEED)
			{
				return ClampPage(_pressPage + step);
			}

			return ClampPage(Mathf.RoundToInt(pagePos));
		}

		private float ClampDragX(float x)
		{
			float first = PageToX(0);
			float last = PageToX(Mathf.Max(0, _pageCount - 1));
			float min = Mathf.Min(first, last);
			float max = Mathf.Max(first, last);

			if (!_elastic)
			{
				return Mathf.Clamp(x, min, max);
			}

			// Past an end the content follows at half speed, up to a limit.
			float limit = Mathf.Abs(_gap) * ELASTIC_LIMIT;
			if (x < min)
			{
				return Mathf.Max(min - limit, min - (min - x) * 0.5f);
			}
			if (x > max)
			{
				return Mathf.Min(max + limit, max + (x - max) * 0.5f);
			}
			return x;
		}

		/// <summary>
		/// How far the scrollable moves, in its parent's units, per screen pixel of pointer travel,
		/// so the content stays under the finger.
		/// </summary>
		private float UnitsPerPixel()
		{
			Camera cam = FindCamera();
			Transform parent = _scrollable.parent;

			if (cam != null)
			{
				Vector3 screen = cam.WorldToScreenPoint(_scrollable.position);
				Vector3 a = cam.ScreenToWorldPoint(new Vector3(screen.x, screen.y, screen.z));
				Vector3 b = cam.ScreenToWorldPoint(new Vector3(screen.x + 1f, screen.y, screen.z));
				Vector3 worldDelta = b - a;
				float local = parent != null ? parent.InverseTransformVector(worldDelta).x : worldDelta.x;

				if (Mathf.Abs(local) > 0.0001f)
				{
					return local;
				}
			}

			// Without a camera the screen width is taken to span the reference canvas width.
			return Screen.width > 0 ? AbstractScreen.SCREEN_WIDTH / Screen.width : 1f;
		}

		private Camera FindCamera()
		{
			Canvas canvas = _scrollable.GetComponentInParent<Canvas>();
			if (canvas != null && canvas.worldCamera != null)
			{
				return canvas.worldCamera;
			}

			AllRendering rendering = FindObjectOfType<AllRendering>();
			if (rendering != null && rendering.MenuCamera != null)
			{
				return rendering.MenuCamera;
			}

			return Camera.main;
		}

		private void SnapComplete()
		{
			_snapTween = null;
			Cycling = false;
			SetCurrentPage(_targetPage, false);
			OnSwipeComplete(_targetPage);
		}

		protected virtual void OnSwipeComplete(int page)
		{
			if (EventSwipeComplete != null)
			{
				EventSwipeComplete(page);
			}
		}

		protected virtual void OnPageFocusChanged(int page)
		{
			if (PageFocusChanged != null)
			{
				PageFocusChanged(page);
			}
		}

		private void SetCurrentPage(int page, bool alwaysReport)
		{
			if (page == CurrentPage && !alwaysReport)
			{
				return;
			}

			CurrentPage = page;
			OnPageFocusChanged(page);
		}

		private void CancelDrag()
		{
			_pressed = false;
			Dragging = false;
		}

		private void KillSnap()
		{
			if (_snapTween != null)
			{
				_snapTween.Kill();
				_snapTween = null;
			}
			Cycling = false;
		}

		private int ClampPage(int page)
		{
			return Mathf.Clamp(page, 0, Mathf.Max(0, _pageCount - 1));
		}

		private float GetX()
		{
			return _scrollable.localPosition.x;
		}

		private void SetX(float x)
		{
			Vector3 p = _scrollable.localPosition;
			_scrollable.localPosition = new Vector3(x, p.y, p.z);
		}

		protected virtual void OnDisable()
		{
			CancelDrag();
		}

		protected virtual void OnDestroy()
		{
			KillSnap();
		}
	}
}
