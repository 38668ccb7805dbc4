using UnityEngine;
using KamiModel;

/// <summary>
/// Not a MonoBehaviour, so OnDestroy is an ordinary method the owner must call. Each view writes
/// three consecutive entries of the parent's shared colour array.
/// </summary>
public class TileView
{
    public delegate void TileViewEvent(TileView tileView);
    /// when the tile view no longer is relevant - to help memory management
    public event TileViewEvent EventTileViewDestroyed;

    // Tile - can be destroyed independently of the view
    [SerializeField]
    public Tile Tile
    {
        get;
        private set;
    }

    // Colours
    PaletteController _paletteController;
    /// <summary>
    /// One-based palette index. 0 means no tile, in which case GetColorIndex returns -1.
    /// </summary>
    int _color;
    bool[] _neighbourOnSide;

    // for the highlight effect - used by tutorials
    public float HighlightAmount
    {
        get;
        private set;
    }

    // initialised
    bool _initialised;
    void Initialise ()
    {
        // only use this once
        if (_initialised)
            return;
        _initialised = true;

        // PART::Colour
        HighlightAmount = 0.0f;
        // One flag per TileNeighbourSide value, so sides must cast to 0..2.
        _neighbourOnSide = new bool[3];
    }

    // pointer to the full mesh colors and our offset position within it
    Color[] _fullMeshColors;
    int _fullMeshOffset;
    PuzzleTilesView _parent;

    // grabs the reference to the full mesh array and tells this block the index and position
    public void Init (PuzzleTilesView parent, Color[] fullMeshColors, int fullMeshOffset)
    {
        Initialise();

        _parent = parent;
        _fullMeshColors = fullMeshColors;
        _fullMeshOffset = fullMeshOffset;
    }

    // Called to prepare the tile view when a new tile is mapped to it
    public void SetTile (PaletteController paletteController, Tile tile, int color)
    {
        _paletteController = paletteController;

        // Remove all previous events
        RemoveAllEvents();

        // new tile
        Tile = tile;
        Tile.EventTileColorChanged += OnTileColorChanged;
        Tile.EventTileDestroyed += OnTileDestroyed;
        Tile.EventNeighbourAdded += OnTileNeighbourAdded;
        Tile.EventNeighbourRemoved += OnTileNeighbourRemoved;
        Tile.EventTileFlashColor += OnTileFlashColor;
        Tile.EventRefreshRegionColor += RefreshRegionColor;

        // set the correct color
        SetColor(color);
    }

    public int GetColorIndex ()
    {
        return _color - 1;
    }

    public Color GetColor ()
    {
        return _paletteController.GetColourForIndex(_color - 1);
    }

    public int GetFullMeshOffset ()
    {
        return _fullMeshOffset;
    }

    public void Enable ()
    {
    }

    /// <summary>
    /// Writes transparent black but keeps the tile and its subscriptions.
    /// </summary>
    public void Disable ()
    {
        // Null out the tile
        _color = 0;

        // setup the right transparent color
        Color color = new Color(0.0f, 0.0f, 0.0f, 0.0f);
        for (int i = 0; i < 3; i++)
        {
            _fullMeshColors[_fullMeshOffset + i] = color; // no tile = transparent
        }
        _parent.SetFullMeshColorsDirty();
    }

    // when the tile view is no longer needed or relevant
    public void EndView ()
    {
        RemoveAllEvents();
        Disable();
    }

    public void OnDestroy ()
    {
        RemoveAllEvents();

        // references
        Tile = null;
        _paletteController = null;

        if (EventTileViewDestroyed != null)
            EventTileViewDestroyed(this);
    }

    void RemoveAllEvents ()
    {
        if (Tile != null)
        {
            Tile.EventTileColorChanged -= OnTileColorChanged;
            Tile.EventTileDestroyed -= OnTileDestroyed;
            Tile.EventNeighbourAdded -= OnTileNeighbourAdded;
            Tile.EventNeighbourRemoved -= OnTileNeighbourRemoved;
            Tile.EventTileFlashColor -= OnTileFlashColor;
            Tile.EventRefreshRegionColor -= RefreshRegionColor;
        }
    }

    /// <summary>
    /// Index 3 reads palette slot 2; an index of 0 or below clears the tile.
    /// </summary>
    public void SetColor (int index)
    {
        _color = index;
        if (index <= 0)
        {
            Disable();
        }
        else
        {
            Color nextColor = _paletteController.GetColourForIndex(index - 1);
            for (int i = 0; i < 3; i++)
            {
                _fullMeshColors[_fullMeshOffset + i] = nextColor;
                _parent.SetFullMeshColorsDirty();
            }
        }
    }

    void OnTileFlashColor(Tile tile, float perc) // perc is normalised 0..1
    {
        HighlightAmount = perc;

        // ignore for material blocks
        if (_paletteController.GetUsesTexture() == false)
        {
            // Each channel rises up to 1.2x with perc, e.g. red 0.5 at perc 0.5 gives 0.55, and
            // alpha becomes 1. Textured palettes only record HighlightAmount.
            float power = 1.2f;
            Color color = _paletteController.GetColourForIndex(_color - 1);
            Color nextColor = new Color(Mathf.Lerp(color.r, color.r * power, perc), Mathf.Lerp(color.g, color.g * power, perc), Mathf.Lerp(color.b, color.b * power, perc));

            for (int i = 0; i < 3; i++)
            {
                _fullMeshColors[_fullMeshOffset + i] = nextColor;
            }
        }
        _parent.SetFullMeshColorsDirty();
    }

    void RefreshRegionColor ()
    {
        // if multiple blocks are doing this - its a bit wastefull
        _parent.SetFullMeshColorsDirty();
    }

    // used to reset the tile after a tutorial effect has tampered with the tile
    public void RevertColor()
    {
        // Rewrites the stored palette colour over any flash brightening. A disabled view stays
        // transparent.
        SetColor(_color);
    }

    void OnTileColorChanged(TileLocation location, Tile tile, int color)
    {
        if (tile != null)
        {
            // Reacts only when the event names the bound tile.
            if (tile == Tile)
            {
                SetColor(color);
            }
        }
    }

    void OnTileDestroyed(TileLocation location, Tile tile)
    {
        if (tile != null)
        {
            if (tile == Tile)
            {
                EndView();
            }
        }
    }

    void OnTileNeighbourAdded(TileLocation location, Tile tile, TileNeighbourSide side, Tile other)
    {
        _neighbourOnSide[(int)side] = true;
    }

    void OnTileNeighbourRemoved(TileLocation location, Tile tile, TileNeighbourSide side, Tile other)
    {
        _neighbourOnSide[(int)side] = false;
    }
}
