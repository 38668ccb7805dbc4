/*
 * Keeps one shared PuzzleView, with a PaletteController on the same GameObject, parented under
 * this singleton. It is built lazily, and only when an AllRendering exists in the scene, because
 * the view needs that object's PuzzleCamera.
 */
using UnityEngine;

public class PoolManager : SingletonBehaviour<PoolManager>
{
    private PuzzleView _sharedPuzzleView;
    private PuzzleView _sharedPhotoView;

    protected override void Awake()
    {
        base.Awake();
    }

    public PuzzleView GetSharedPuzzleView()
    {
        // The scene search runs on every call, even when the shared view already exists.
        AllRendering rendering = GameObject.FindObjectOfType<AllRendering>();

        // Without an AllRendering, this returns the stored view, or null if none has been built
        // yet.
        if (_sharedPuzzleView == null && rendering != null)
        {
            GameObject puzzleGo = new GameObject("Puzzle");
            puzzleGo.transform.SetParent(transform, false);

            _sharedPuzzleView = puzzleGo.AddComponent<PuzzleView>();
            _sharedPuzzleView.Retain();
            _sharedPuzzleView.Init(false);

            var palette = puzzleGo.AddComponent<PaletteController>();
            palette.Init(false);
            palette.Retain();

            if (rendering != null && _sharedPuzzleView != null)
            {
                _sharedPuzzleView.SetInfo(palette, rendering.PuzzleCamera, false);
            }
        }
        return _sharedPuzzleView;
    }

    /// <summary>
    /// Adopts the given view only when nothing is stored. Otherwise the argument is ignored and the
    /// stored view is the one reparented.
    /// </summary>
    public void ReturnSharedPuzzleView(PuzzleView view)
    {
        if (_sharedPuzzleView == null)
        {
            _sharedPuzzleView = view;
        }
        // Passing false keeps the view's local transform values instead of preserving its world
        // position.
        _sharedPuzzleView.transform.SetParent(transform, false);
    }
}
