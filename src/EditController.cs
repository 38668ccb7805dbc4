/*
 * Turns screen touches and mouse input into puzzle edits or play moves each frame, depending on
 * EditMode. In edit mode, input runs through a small state machine held in _controlState. A single
 * press becomes a tap, or a painted path once it moves past a drag threshold. Two tracked touches
 * pan and scale the PuzzleView, and a third touch paints while the view moves. Each painted point
 * is mapped to a triangular tile and passed to PuzzleModel.PerformEdit with the palette's active
 * color; the view, palette and puzzle are retained here and released in OnDestroy.
 */
using KamiModel;
using UnityEngine;

public class EditController : DependancyBehaviour
{
	/// <summary>
	/// Squared screen distance in pixels: a single touch must move more than 10 pixels (10 squared
	/// is 100) from where it went down before it counts as a drag rather than a tap.
	/// </summary>
	private const float _screenSpaceDragThreshholdSq = 100.0f;

	private PuzzleView _puzzleView = null;
	private PaletteController _paletteController = null;
	/// <summary>
	/// Model that receives edits and moves; it is null until SetPuzzle, and presses are dropped
	/// while it is null.
	/// </summary>
	private PuzzleModel _puzzle = null;	
	/// <summary>
	/// Chooses which path Update runs: edit gestures through the state machine, or play taps that
	/// perform moves.
	/// </summary>
	public bool EditMode = true;

	public delegate void EditEvent();

	/// <summary>
	/// Raised only when PerformEdit reports that an edit was applied.
	/// </summary>
	public event EditEvent EventEditMade;

	/// <summary>
	/// Current gesture state; it is serialized so it shows in the inspector, and it advances once
	/// per frame in UpdateEditTouches.
	/// </summary>
	[UnityEngine.SerializeField] private EditControllerControlState _controlState = EditControllerControlState.Waiting;

	/// <summary>
	/// While a single touch is deciding between tap and drag, this holds where it went down; during
	/// a drag it holds the last painted screen point.
	/// </summary>
	private Vector2 _firstTouchPaintPrevious = Vector2.zero;
	/// <summary>
	/// Last painted screen point of the third finger during a two-finger move.
	/// </summary>
	private Vector2 _thirdTouchPaintPrevious = Vector2.zero;

	/// <summary>
	/// Finger IDs of touches 0 and 1, captured at multi-touch start; a frame counts as the same
	/// gesture only while both IDs still match.
	/// </summary>
	private int[] _multiTouchIDs = new int[2];
	/// <summary>
	/// World points under the two tracked fingers at the previous sample, used as the reference for
	/// pan and scale.
	/// </summary>
	private Vector3[] _multiTouchWorldPos = new Vector3[2];

	//* - - LIFE CYCLE - - ** - - - - - - - - - - - - - - - - - - - - - - - - - - *

	public void Init(PuzzleView grid, PaletteController palette)
	{
		// Both collaborators are retained here and released in OnDestroy, so their reference
		// counts stay balanced.
		_puzzleView = grid;
		_puzzleView.Retain();
		_paletteController = palette;
		_paletteController.Retain();
	}

	/// <summary>
	/// Starts blocked, so Update does nothing until ToggleInputsBlocked(false) is called.
	/// </summary>
	private bool _inputsBlocked = true;
	public void ToggleInputsBlocked(bool blocked)
	{
		_inputsBlocked = blocked;
	}

	/// <summary>
	/// Releases each object this controller retained and nulls its field, so a second call releases
	/// nothing twice.
	/// </summary>
	private void OnDestroy()
	{
		if(_paletteController != null)
		{
			_paletteController.Release();
			_paletteController = null;
		}
		
		if(_puzzleView != null)
		{
			_puzzleView.Release();
			_puzzleView = null;
		}
		
		if(_puzzle != null)
		{
			_puzzle.Release();
			_puzzle = null;
		}
	}

	//* - - LEVELS - - ** - - - - - - - - - - - - - - - - - - - - - - - - - - - - *
	
	public void SetPuzzle(PuzzleModel puzzle)
	{
		// Setting the same model again returns early, leaving its retain count unchanged;
		// otherwise the old model is released before the new one is retained, and null just clears
		// it.
		if (puzzle == _puzzle)
			return;

		if(_puzzle != null)
			_puzzle.Release();

		_puzzle = puzzle;

		if(_puzzle != null)
			_puzzle.Retain();
	}
	
	//* - - GAMEPLAY - - ** - - - - - - - - - - - - - - - - - - - - - - - - - - - *

	void Update()
	{
		// Input is skipped while blocked here or while the global InputManager disallows game
		// input.
		if (_inputsBlocked || !AbstractSingleton<InputManager>.Instance.InputAllowed(InputType.Game)) {
			return;
		}

		if(EditMode)
			UpdateEditTouches();
		else
			UpdatePlayTouches();
	}

	void UpdatePlayTouches()
	{
		// With no real touches, a left mouse press stands in for one tap, acting only on the frame
		// the button goes down.
		if(Input.touchCount == 0)
		{
			// Simulate touches with the mouse for the debug editor
			if (Input.GetMouseButtonDown(0))
			{
				Vector2 screenPos = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
				SinglePlayTouch(screenPos);
			}

			return;
		}

		// Iterate through all fresh touches
		Touch[] touches = Input.touches;
		// Visits indexes 0 to count-1; only touches that began this frame act, so a held finger
		// fires a single move.
		for(int i = -1, amt = touches.Length; ++i < amt;)
			if(touches[i].phase == TouchPhase.Began)
				SinglePlayTouch(touches[i].position);
	}

	void UpdateEditTouches()
	{
		// Determine touches
		int touchCount = Input.touchCount;
		// With no touches, a held left mouse button counts as one touch, so the same state machine
		// serves desktop drags.
		if(touchCount == 0)
			touchCount = Input.GetMouseButton(0) ? 1 : 0;
		touchCount = Mathf.Min(touchCount, 1);

		// Determine if we're multitouching
		bool isMultiTouching = false;
		// A frame is a continuing multi-touch only when touches 0 and 1 keep the finger IDs stored
		// by HandleMultiTouchStart.
		if(touchCount > 1)
			if(_multiTouchIDs[0] == Input.GetTouch(0).fingerId)
				if(_multiTouchIDs[1] == Input.GetTouch(1).fingerId)
					isMultiTouching = true;

		// Get current screen touch data
		Vector2 touchPosition = (Input.touches != null && Input.touches.Length > 0)
			? Input.touches[0].position
			: new Vector2(Input.mousePosition.x, Input.mousePosition.y);

		// Update our state machine
		switch(_controlState)
		{
			case EditControllerControlState.Waiting:

				// One contact: the code remembers where it landed and waits to see whether it
				// moves past the threshold.
				if (touchCount == 1)
				{
					// Touched solo; may be paint
					_firstTouchPaintPrevious = touchPosition;
					_controlState = EditControllerControlState.OneDownWaiting;
				}
				else if (touchCount >= 2)
				{
					// Touched two or more, start move
					_controlState = EditControllerControlState.TwoDown;
					// The state is set before this call because HandleMultiTouchStart puts it back
					// to Waiting when either touch is not over the puzzle.
					HandleMultiTouchStart();
				}
				else
				{
					_controlState = EditControllerControlState.Waiting;
				}

				break;

			case EditControllerControlState.OneDownWaiting:

				if (touchCount == 1)
				{
					// Still down and single, check movement
					float screenSpaceDelta = Vector2.SqrMagnitude(touchPosition - _firstTouchPaintPrevious);
					// Example: down at (100,100) and now at (108,107) gives 64+49 = 113 > 100, so
					// the path from the down point is painted and the state becomes DragPaint; at
					// (105,105) the square is 50 and nothing happens yet.
					if (screenSpaceDelta > _screenSpaceDragThreshholdSq)
					{
						// Moved, paint
						HandleEditTouch(_firstTouchPaintPrevious, touchPosition);
						_firstTouchPaintPrevious = touchPosition;

						_controlState = EditControllerControlState.DragPaint;
					}
				}
				else if (touchCount >= 2)
				{
					// Touched two or more, start move
					_controlState = EditControllerControlState.TwoDown;
					HandleMultiTouchStart();
				}
				else
				{
					// Release, paint
					HandleEditTouch(_firstTouchPaintPrevious, _firstTouchPaintPrevious);
					_controlState = EditControllerControlState.Waiting;
				}

				break;

			case EditControllerControlState.DragPaint:

				if (touchCount >= 2)
				{
					// Touched two or more, start move
					_controlState = EditControllerControlState.TwoDown;
					HandleMultiTouchStart();
				}
				else if (touchCount == 1)
				{
					// Still single, paint
					HandleEditTouch(_firstTouchPaintPrevious, touchPosition);
					// Each frame paints only the segment since the previous sample, so consecutive
					// segments join end to end.
					_firstTouchPaintPrevious = touchPosition;
				}
				else
				{
					// Release touch
					_controlState = EditControllerControlState.Waiting;
				}

				break;

			case EditControllerControlState.TwoDown:

				if (isMultiTouching && touchCount >= 2)
				{
					// Still multiple, move
					HandleMultiTouchChange();

					if (touchCount >= 3)
					{
						// Also tracking an additional touch, paint both
						_thirdTouchPaintPrevious = Input.GetTouch(2).position;
						_controlState = EditControllerControlState.TwoDownAndDrag;
					}
				}
				else if (touchCount == 1)
				{
					// Lost track of one of those two touches, likely got hit by an accidental first touch!
					_controlState = EditControllerControlState.TwoDownReanchor;
				}
				else
				{
					// Released, stop moving
					HandleMultiTouchEnd();
					_controlState = EditControllerControlState.Waiting;
				}

				break;

			case EditControllerControlState.TwoDownReanchor:

				// Any two touches restart the gesture with fresh finger IDs and world anchors,
				// since the old pair is no longer trusted.
				if (touchCount >= 2)
				{
					// Reacquired two that we're not tracking, so treat all prior as invalid. Restart two down.
					_controlState = EditControllerControlState.TwoDown;
					HandleMultiTouchStart();
				}
				else if (touchCount == 1)
				{
					// Still down and single, signalling that we do not really want these two after all.
				}
				else
				{
					// Released, stop moving
					HandleMultiTouchEnd();
					_controlState = EditControllerControlState.Waiting;
				}

				break;

			case EditControllerControlState.TwoDownAndDrag:

				if (isMultiTouching && touchCount >= 3)
				{
					// Still paintable, move
					HandleMultiTouchChange();

					// Still multiple and dragging also, drag
					Vector2 thirdTouchPosition = Input.GetTouch(2).position;
					// The third finger paints the segment since its last position while the first
					// two keep moving the view.
					HandleEditTouch(_thirdTouchPaintPrevious, thirdTouchPosition);
					_thirdTouchPaintPrevious = thirdTouchPosition;
				}
				else if (isMultiTouching && touchCount == 2)
				{
					// Lost track of the third tracked touch, just still moving
					HandleMultiTouchChange();
					_controlState = EditControllerControlState.TwoDown;
				}
				else if (touchCount == 1)
				{
					// Lost track of first or second touch, just end
					HandleMultiTouchEnd();
					// The view's multi-touch is ended, but the state waits in TwoDownReanchor for
					// a new pair or a full release.
					_controlState = EditControllerControlState.TwoDownReanchor;
				}
				else
				{
					// Released, stop moving
					HandleMultiTouchEnd();
					_controlState = EditControllerControlState.Waiting;
				}

				break;
		}
	}

	void HandleMultiTouchStart()
	{
		// Anchors a pan and scale gesture on touches 0 and 1 when both are over the puzzle,
		// storing their world points and finger IDs; with fewer than two touches, or when either
		// touch misses the puzzle, the state drops back to Waiting.
		Vector3 first = Vector3.zero;
		Vector3 second = Vector3.zero;

		if (Input.touchCount >= 2)
		{
			if (GetWorldOnPuzzleForScreenspace(Input.GetTouch(0).position, ref first, true))
			{
				if (GetWorldOnPuzzleForScreenspace(Input.GetTouch(1).position, ref second, true))
				{
					// Start multitouch with first two touches
					_multiTouchWorldPos[0] = first;
					_multiTouchWorldPos[1] = second;
					_multiTouchIDs[0] = Input.GetTouch(0).fingerId;
					_multiTouchIDs[1] = Input.GetTouch(1).fingerId;
					return;
				}
			}
		}

		_controlState = EditControllerControlState.Waiting;
	}

	void HandleMultiTouchChange()
	{
		// Compares the two fingers' current world points with the stored ones and gives the view a
		// pan offset and a scale ratio; if either touch cannot be mapped, the state returns to
		// Waiting.
		Vector3 first = Vector3.zero;
		Vector3 second = Vector3.zero;

		if(Input.touchCount >= 2)
			if(GetWorldOnPuzzleForScreenspace(Input.GetTouch(0).position, ref first, false))
				if(GetWorldOnPuzzleForScreenspace(Input.GetTouch(1).position, ref second, false))
				{
					// Continue multitouch
					float initialDistance = Vector3.Distance(_multiTouchWorldPos[0], _multiTouchWorldPos[1]);
					float currentDistance = Vector3.Distance(first, second);
					// Scale ratio since the last sample; for example, fingers 4 units apart before
					// and 6 units apart now give 1.5.
					float dist = currentDistance / initialDistance;

					Vector3 initialCenter = Vector3.Lerp(_multiTouchWorldPos[0], _multiTouchWorldPos[1], 0.5f);
					Vector3 currentCenter = Vector3.Lerp(first, second, 0.5f);
					Vector3 delta = currentCenter - initialCenter;
					// Only the in-plane shift of the midpoint is passed on, with depth zeroed; for
					// example, a midpoint moving from (1,2,0) to (1.5,1,0.3) gives delta
					// (0.5,-1,0).
					delta.z = 0;

					_puzzleView.MultitouchTransform(delta, dist);

					// The points are sampled again after the view has moved, so the next frame
					// measures against where the fingers map now rather than before this
					// transform.
					GetWorldOnPuzzleForScreenspace(Input.GetTouch(0).position, ref first, false);
					GetWorldOnPuzzleForScreenspace(Input.GetTouch(1).position, ref second, false);
					_multiTouchWorldPos[0] = first;
					_multiTouchWorldPos[1] = second;

					return;
				}

		_controlState = EditControllerControlState.Waiting;
	}

	void HandleMultiTouchEnd()
	{
		// Lets the view finish the gesture it was given through MultitouchTransform.
		_puzzleView.MultitouchEnd();
	}

	void HandleEditTouch(Vector2 fromPosition, Vector2 toPosition)
	{
		// Interpolate from fromPosition to toPosition to catch
		// any skips in screen position. Unfortunate that we're
		// walking along a vector; hopefully we save this work and
		// not redundancy, though navigating from (0,0) to (20,5)
		// strikes me as somewhat unlikely.

		// Start
		SingleEditTouch(fromPosition);

		// Path
		float stepSize = 2.0f;
		Vector2 delta = toPosition - fromPosition;

		// Example: from (0,0) to (10,0) gives length 10 and times = 5, so samples land at
		// fractions 0, 0.2, 0.4, 0.6 and 0.8, and then the end point is sent with last set. A move
		// under 2 pixels gives times = 0, leaving only the start and end calls.
		int times = Mathf.FloorToInt(delta.magnitude / stepSize);
		for(int t = -1; ++t < times;)
			SingleEditTouch(fromPosition + (delta * (t * 1.0f / (times * 1.0f))));

		// End
		SingleEditTouch(toPosition, true);
	}

	/// <summary>
	/// Maps a screen point to a triangular tile. Only points over the puzzle count; the local point
	/// becomes fractional grid coordinates, and the fractions pick the half of the cell. Half 0 is
	/// where offset.x + offset.y &lt; 1: grid (3.2, 5.3) gives cell (3,5) and half 0, while grid
	/// (3.7, 5.6) gives half 1.
	/// </summary>
	void SingleEditTouch(Vector2 screenPosition, bool last = false)
	{
		Vector3 localTileSpace = Vector3.zero;
		if(GetLocalOnPuzzleForScreenspace(screenPosition, ref localTileSpace, true))
		{
			Vector2 grid = TriangleUtils.LocalToGrid(localTileSpace);
			int x = Mathf.FloorToInt(grid.x);
			int y = Mathf.FloorToInt(grid.y);
			Vector2 offset = new Vector2(grid.x - x, grid.y - y);
			TileLocation tileLocation = new TileLocation(x, y, ((1.0f - offset.x) > offset.y) ? 0 : 1);

			// Only edit mode applies the tile; last marks the final sample of a stroke for
			// PerformEdit.
			if(EditMode)
				OnTilePressed(tileLocation, last);
		}
	} 

	/// <summary>
	/// Uses the same tile mapping as SingleEditTouch, but the local point must also pass
	/// TriangleUtils.CheckLocalInBounds before it is used for a move.
	/// </summary>
	void SinglePlayTouch(Vector2 screenPosition)
	{
		Vector3 localTileSpace = Vector3.zero;
		if(GetLocalOnPuzzleForScreenspace(screenPosition, ref localTileSpace, true))
		{
			Vector2 grid = TriangleUtils.LocalToGrid(localTileSpace);

			if (!TriangleUtils.CheckLocalInBounds((Vector2)localTileSpace)) {
				return;
			}

			int x = Mathf.FloorToInt(grid.x);
			int y = Mathf.FloorToInt(grid.y);
			Vector2 offset = new Vector2(grid.x - x, grid.y - y);
			TileLocation tileLocation = new TileLocation(x, y, ((1.0f - offset.x) > offset.y) ? 0 : 1);

			if(!EditMode)
				OnTileAltPressed(tileLocation);
		}
	}

	bool GetWorldOnPuzzleForScreenspace(Vector2 screenSpace, ref Vector3 world, bool allowOverPuzzleOnly=false)
	{
		// With no view set, the mapping reports failure instead of calling into the view.
		if (!_puzzleView)
			return false;
		return _puzzleView.GetWorldOnPuzzleForScreenspace(screenSpace, ref world, allowOverPuzzleOnly);
	}

	bool GetLocalOnPuzzleForScreenspace(Vector2 screenSpace, ref Vector3 local, bool allowOverPuzzleOnly=false)
	{
		if (!_puzzleView)
			return false;
		return _puzzleView.GetLocalOnPuzzleForScreenspace(screenSpace, ref local, allowOverPuzzleOnly);
	}

	void OnTilePressed(TileLocation location, bool last = false)
	{
		// Blocked input stops edits here as well as in Update.
		if (_inputsBlocked) {
			return;
		}

		if(_puzzle == null)
			return;

		// The active color is read for each tile, so a color change in the middle of a stroke
		// applies to later samples.
		int color = _paletteController.ActiveColor;
		if(_puzzle.PerformEdit(location, color, last))
			if(EventEditMade != null)
				EventEditMade();
	}

	void OnTileAltPressed(TileLocation location)
	{
		if(_puzzle == null)
			return;

		int color = _paletteController.ActiveColor;
		// Play mode submits a move with the active color; no event is raised for it.
		_puzzle.PerformMove(location, color);
	}
	
}
