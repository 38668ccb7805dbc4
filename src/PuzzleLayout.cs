/*
 * Works out where the puzzle and its side UI panel sit for three layouts: iPhone X, a tall phone,
 * and a wide screen where the panel is rotated to stand beside the puzzle. Init stores the puzzle
 * and panel transforms and fills the cached panel height, puzzle offset and on/offscreen
 * positions. It then sets _setLayout so later calls return those cached values. MoveUIPanelIn and
 * MoveUIPanelOut tween the panel along X when the layout is wide and along Y otherwise. On iPhone
 * X, the position, scale and panel height depend only on the device, whatever Wide returns.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using LandeTor;
public static class PuzzleLayout
{
	public static readonly float DEFAULT_PALETTE_HEIGHT = 191.1f;

	public static readonly float IPHONE_X_PALETTE_HEIGHT = 298.5f;

	public static readonly float IPHONE_X_EXTRA_PALETTE_HEIGHT = 155f;

	private static readonly float UI_PANEL_OFFSCREEN_HEIGHT = -200f;

	private static readonly float UI_PANEL_OFFSCREEN_HEIGHT_IPHONEX = -412.6f;

	private static readonly float MIN_SCREEN_RATIO_FOR_WIDE = 0.69f;

	public static readonly float ARROW_TO_UI_POSITION_X = 383f;

	private static Transform _puzzleParent;

	private static Transform _uiPanel;

	private static bool _wide;

	private static bool _setLayout;

	private static bool _setWide;

	private static float _puzzleOffset;

	private static float _uiPanelHeight;

	private static float _uiPanelOnscreen;

	private static float _uiPanelOffscreen;

	private static readonly Vector3 PUZZLE_POSITION_PHONE = new Vector3(0f, 0f, -15f);

	private static readonly Vector3 PUZZLE_POSITION_IPHONEX = new Vector3(0f, 6.5f, -15f);

	private static readonly Vector3 PUZZLE_SCALE_PHONE = new Vector3(1.56f, 1.56f, 1f);

	private static readonly Vector3 PUZZLE_SCALE_WIDE = new Vector3(1.7121f, 1.7121f, 1f);

	private static readonly Vector3 PUZZLE_SCALE_IPHONEX = new Vector3(1.2897f, 1.2897f, 1f);

	/// <summary>
	/// Must run before the wide layout is used, because CalculatePuzzleOffset reads _uiPanel and
	/// _puzzleParent. The calls run in dependency order: height first, then offset, then onscreen,
	/// and offscreen last since it adds height to onscreen.
	/// </summary>
	public static void Init(Transform puzzleParent, Transform uiPanel)
	{
		PuzzleLayout._puzzleParent = puzzleParent;
		PuzzleLayout._uiPanel = uiPanel;
		PuzzleLayout.GetUIPanelHeight();
		PuzzleLayout.CalculatePuzzleOffset();
		PuzzleLayout.GetUIPanelOnscreen();
		PuzzleLayout.GetUIPanelOffscreen();
		PuzzleLayout._setLayout = true;
		if (PuzzleLayout.Wide())
		{
			PuzzleLayout._uiPanel.transform.localPosition = Vector3.zero;
			// Turning the panel 90 degrees about Z is why the wide layout slides it along X and
			// uses the screen's canvas height as its length.
			PuzzleLayout._uiPanel.transform.rotation = Quaternion.AngleAxis(90f, Vector3.forward);
		}
		PuzzleLayout._uiPanel.GetComponent<RectTransform>().sizeDelta = PuzzleLayout.GetUIPanelSize();
	}

	/// <summary>
	/// Clears the flag so the next Wide call recomputes the aspect ratio.
	/// </summary>
	public static void ResetWide()
	{
		PuzzleLayout._setWide = false;
	}

	public static bool Wide()
	{
		if (!PuzzleLayout._setWide)
		{
			// Width over height: 1536x2048 gives 0.75, which is wide, while 1125x2436 gives about
			// 0.46, which is not.
			PuzzleLayout._wide = ((float)Screen.width / (float)Screen.height >= PuzzleLayout.MIN_SCREEN_RATIO_FOR_WIDE);
			// If an ARPuzzleManager exists in the scene, the layout is always treated as not wide.
			if (UnityEngine.Object.FindObjectOfType<ARPuzzleManager>() != null)
			{
				PuzzleLayout._wide = false;
			}
		}
		return PuzzleLayout._wide;
	}

	private static Vector2 GetUIPanelSize()
	{
		float x = (!PuzzleLayout.Wide()) ? AbstractScreen.SCREEN_WIDTH : AbstractScreen.CANVAS_HEIGHT;
		float platformBasedUIPanelHeight = PuzzleLayout.GetPlatformBasedUIPanelHeight(false, true);
		return new Vector2(x, platformBasedUIPanelHeight);
	}

	/// <summary>
	/// The iPhone X check comes first, so overrideToDefault has no effect there; active false
	/// selects the smaller extra palette height.
	/// </summary>
	public static float GetPlatformBasedUIPanelHeight(bool overrideToDefault = false, bool active = true)
	{
		float result = 0f;
		if (LayoutHelper.IsIphoneX())
		{
			result = ((!active) ? PuzzleLayout.IPHONE_X_EXTRA_PALETTE_HEIGHT : PuzzleLayout.IPHONE_X_PALETTE_HEIGHT);
		}
		else if (PuzzleLayout.Wide() && !overrideToDefault)
		{
			result = PuzzleLayout.GetUIPanelHeight();
		}
		else
		{
			result = PuzzleLayout.DEFAULT_PALETTE_HEIGHT;
		}
		return result;
	}

	public static Vector3 GetPuzzlePosition()
	{
		if (LayoutHelper.IsIphoneX())
		{
			return PuzzleLayout.PUZZLE_POSITION_IPHONEX;
		}
		if (!PuzzleLayout.Wide())
		{
			return PuzzleLayout.PUZZLE_POSITION_PHONE;
		}
		// In the wide layout the puzzle shifts left by the projected offset, so it stays clear of
		// the panel at its side.
		return new Vector3(-PuzzleLayout.CalculatePuzzleOffset(), -9.66f, -15f);
	}

	private static float CalculatePuzzleOffset()
	{
		if (!PuzzleLayout._setLayout)
		{
			// Measures half the panel's length in UI world space and turns it into a viewport
			// offset through the UI camera. It then casts puzzle-camera rays through that offset
			// and through the viewport origin onto a back-facing plane through the phone puzzle
			// position. The gap between the hit points, in the puzzle parent's local X, is the
			// offset.
			AllRendering allRendering = UnityEngine.Object.FindObjectOfType<AllRendering>();
			Camera uiCamera = UnityEngine.Object.FindObjectOfType<LevelScreen>().UICamera;
			Camera puzzleCamera = allRendering.PuzzleCamera;
			Transform uiPanelParent = PuzzleLayout._uiPanel.parent;
			Transform puzzleParentParent = PuzzleLayout._puzzleParent.parent;
			float magnitude = uiPanelParent.TransformVector(new Vector3(PuzzleLayout.GetUIPanelHeight() * 0.5f, 0f, 0f)).magnitude;
			Vector3 position = uiCamera.WorldToViewportPoint(new Vector3(magnitude, 0f, 0f)) - uiCamera.WorldToViewportPoint(Vector3.zero);
			Vector3 point = puzzleParentParent.TransformPoint(PuzzleLayout.PUZZLE_POSITION_PHONE);
			Plane plane = new Plane(Vector3.back, point);
			Ray ray = puzzleCamera.ViewportPointToRay(position);
			Ray ray2 = puzzleCamera.ViewportPointToRay(Vector3.zero);
			// If either ray misses the plane, the previous _puzzleOffset is kept, and that is 0
			// before any hit.
			if (plane.Raycast(ray, out float enter) && plane.Raycast(ray2, out float enter2))
			{
				Vector3 offset = ray.GetPoint(enter) - ray2.GetPoint(enter2);
				Vector3 localOffset = puzzleParentParent.InverseTransformVector(offset);
				PuzzleLayout._puzzleOffset = Mathf.Abs(localOffset.x);
			}
		}
		return PuzzleLayout._puzzleOffset;
	}

	public static Vector3 GetPuzzleScale()
	{
		if (LayoutHelper.IsIphoneX())
		{
			return PuzzleLayout.PUZZLE_SCALE_IPHONEX;
		}
		return (!PuzzleLayout.Wide()) ? PuzzleLayout.PUZZLE_SCALE_PHONE : PuzzleLayout.PUZZLE_SCALE_WIDE;
	}

	public static float GetUIPanelHeight()
	{
		if (!PuzzleLayout._setLayout)
		{
			// The panel gets the screen width left over after the puzzle grid: each triangle is
			// canvas height divided by the rows, and the grid width is that times the triangle
			// height factor and the column count.
			float canvasHeight = AbstractScreen.CANVAS_HEIGHT;
			float triangleSize = canvasHeight / TriangleUtils.NUM_TRIANGLES_HEIGHT;
			float puzzleWidth = triangleSize * (TriangleUtils.EQ_TRI_HEIGHT * TriangleUtils.NUM_TRIANGLES_WIDTH);
			PuzzleLayout._uiPanelHeight = AbstractScreen.SCREEN_WIDTH - puzzleWidth;
		}
		return PuzzleLayout._uiPanelHeight;
	}

	public static void MoveUIPanelIn(Transform uiPanel, float time = 0.5f)
	{
		AbstractSingleton<SoundProxy>.Instance.PlayWhoosh(0.075f, 0f);
		if (PuzzleLayout.Wide())
		{
			uiPanel.DOLocalMoveX(PuzzleLayout.GetUIPanelOnscreen(), time, false);
		}
		else
		{
			uiPanel.DOLocalMoveY(0f, time, false);
		}
	}

	public static void MoveUIPanelOut(Transform uiPanel, float time = 0.5f)
	{
		if (PuzzleLayout.Wide())
		{
			uiPanel.DOLocalMoveX(PuzzleLayout.GetUIPanelOffscreen(), time, false).SetEase(Ease.InOutQuad);
		}
		else if (LayoutHelper.IsIphoneX())
		{
			uiPanel.DOLocalMoveY(PuzzleLayout.UI_PANEL_OFFSCREEN_HEIGHT_IPHONEX, time, false).SetEase(Ease.InOutQuad);
		}
		else
		{
			uiPanel.DOLocalMoveY(PuzzleLayout.UI_PANEL_OFFSCREEN_HEIGHT, time, false).SetEase(Ease.InOutQuad);
		}
	}

	public static float GetUIPanelOnscreen()
	{
		if (!PuzzleLayout._setLayout)
		{
			// Centres the panel inside the leftover strip; for example, a width of 1000 and a
			// panel of 300 give 500 - 150 = 350.
			PuzzleLayout._uiPanelOnscreen = AbstractScreen.SCREEN_WIDTH * 0.5f - PuzzleLayout.GetUIPanelHeight() * 0.5f;
		}
		return PuzzleLayout._uiPanelOnscreen;
	}

	public static float GetUIPanelOffscreen()
	{
		if (!PuzzleLayout._setLayout)
		{
			// Shifts the panel one full length past onscreen, so with the numbers above it moves
			// to 650.
			PuzzleLayout._uiPanelOffscreen = PuzzleLayout.GetUIPanelOnscreen() + PuzzleLayout.GetUIPanelHeight();
		}
		return PuzzleLayout._uiPanelOffscreen;
	}
}
