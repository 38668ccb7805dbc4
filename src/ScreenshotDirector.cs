/*
 * Builds and keeps an offscreen puzzle rig used to render level thumbnails: a puzzle view, a
 * palette controller, a disabled camera and an empty puzzle model. Initialise runs only once and
 * is also called from SetLevelInfo, so setting a level is enough to create the rig. SetLevelInfo
 * chooses the palette and lighting, then loads the level into the shared model. The view and
 * palette are retained, and OnDestroy releases them along with the model.
 */
using System;
using KamiModel;
using UnityEngine;

public class ScreenshotDirector : MonoBehaviour
{
	private PuzzleModel _puzzle;

	private PuzzleView _puzzleView;

	private PaletteController _paletteController;

	private LevelInfo _levelInfo;

	private bool _initialised;

	private bool _hidden;

	/// <summary>
	/// The camera is disabled, so it draws only when rendered explicitly. Its culling mask limits
	/// it to the PhotoPuzzleTiles layer, and the white clear colour with zero alpha leaves the
	/// background transparent.
	/// </summary>
	public void Initialise()
	{
		if (this._initialised)
		{
			return;
		}
		this._initialised = true;
		GameObject viewObject = new GameObject();
		viewObject.transform.SetParent(base.transform, false);
		this._puzzleView = viewObject.AddComponent<PuzzleView>();
		this._puzzleView.Init(true);
		this._paletteController = viewObject.AddComponent<PaletteController>();
		this._paletteController.Init(true);
		this._paletteController.Retain();
		GameObject cameraObject = new GameObject("Camera");
		cameraObject.transform.SetParent(this._puzzleView.transform, false);
		cameraObject.transform.localPosition = new Vector3(0f, 0f, -100f);
		Camera camera = cameraObject.AddComponent<Camera>();
		camera.enabled = false;
		camera.fieldOfView = 62.6f;
		camera.farClipPlane = 105f;
		camera.nearClipPlane = 95f;
		camera.depth = -10f;
		camera.cullingMask = 1 << LayerMask.NameToLayer("PhotoPuzzleTiles");
		camera.clearFlags = CameraClearFlags.SolidColor;
		camera.backgroundColor = new Color(1f, 1f, 1f, 0f);
		this._puzzleView.SetInfo(this._paletteController, camera, false);
		this._puzzleView.transform.SetParent(base.transform, false);
		this._puzzleView.Retain();
		this._puzzleView.transform.localPosition = new Vector3(0f, 0f, 0f);
		// Swaps the controller created above for the one the view exposes; OnDestroy later
		// releases that one.
		this._paletteController = this._puzzleView.ColorPalette;
		this._puzzle = new PuzzleModel();
		this.SetPuzzle(this._puzzle);
	}

	public void ClearPuzzleView()
	{
		if (this._puzzleView == null)
		{
			return;
		}
		this._puzzleView.Release();
		this._puzzleView = null;
	}

	/// <summary>
	/// Releases the view first, then the palette controller, then the model.
	/// </summary>
	private void OnDestroy()
	{
		this.ClearPuzzleView();
		if (this._paletteController != null)
		{
			this._paletteController.Release();
		}
		this._paletteController = null;
		if (this._puzzle != null)
		{
			this._puzzle.Release();
		}
	}

	public Camera GetPuzzleCamera()
	{
		return this._puzzleView.Camera;
	}

	public Transform GetPuzzleTilesTransform()
	{
		return this._puzzleView.GetTilesTransform();
	}

	public PaletteController GetPaletteController()
	{
		return this._paletteController;
	}

	/// <summary>
	/// Shows the tiles again if HidePuzzle hid them. Story levels try a palette named after the
	/// GUID without its last character, so GUID "abc1" tries "abc", and they keep levelInfo.Palette
	/// when no such palette exists. Sharing renders lit; otherwise the palette is unlit.
	/// </summary>
	public void SetLevelInfo(LevelInfo levelInfo, int sharing = 0)
	{
		if (this._hidden)
		{
			this._hidden = false;
			this._puzzleView.ShowTiles();
		}
		this.Initialise();
		string palette = levelInfo.Palette;
		if (levelInfo.Type == LevelType.Story)
		{
			string paletteName = levelInfo.GUID.Substring(0, levelInfo.GUID.Length - 1);
			if (ResourceUtils.GetPaletteForName(paletteName, false, false) != null)
			{
				palette = paletteName;
			}
		}
		if (sharing > 0)
		{
			this._paletteController.SetLit();
		}
		else
		{
			this._paletteController.SetUnlit();
		}
		this._paletteController.SetPalette(ResourceUtils.GetPaletteForName(palette, false, true));
		this._puzzle.SetLevelInfo(levelInfo);
		this._puzzleView.RefreshPaletteSettings();
		this._puzzleView.UpdateFullColorList();
	}

	public void ClearPuzzle()
	{
		this._puzzleView.DestroyTiles();
	}

	public void HidePuzzle()
	{
		if (this._hidden)
		{
			return;
		}
		this._hidden = true;
		this._puzzleView.HideTiles();
	}

	private void SetPuzzle(PuzzleModel puzzle)
	{
		this._puzzle = puzzle;
		this._puzzle.Init(false);
		this._puzzleView.SetPuzzle(this._puzzle, true);
	}
}
