/*
 * Chooses and builds the materials that draw puzzle triangles and region edges for the current
 * palette, and answers colour and material lookups by palette index. Init caches shader property
 * IDs and sets lit or prelit mode, then SetMaterials loads shared materials from Resources based
 * on the unlit, AR, low-power and prelit flags. For texture palettes it creates one material copy
 * per entry with that entry's texture, scale and edge colour. SetPalette copies colours and
 * textures from a Palette, rebuilds the materials and raises EventPaletteChanged. Init should run
 * before the first SetPalette, since the per-entry materials use the property IDs it caches.
 */
using UnityEngine;

public class PaletteController : DependancyBehaviour {
  public const string FOLDBACK_MATERIAL = "Materials/FoldPaperBack";
  public const string FLATBACK_MATERIAL = "Materials/FlatPaperBack";
  // Material paths
  public const string FOLDTRI_MATERIAL = "Materials/FoldTriangle";
  public const string FOLDTRI_TEXTURE_MATERIAL = "Materials/FoldTriangleTextured";

  public const string FLATTRI_MATERIAL = "Materials/FlatTriangle";
  public const string FLATTRI_TEXTURE_MATERIAL = "Materials/FlatTriangleTextured";

  public const string FOLDTRI_PRELIT_MATERIAL = "Materials/FoldTrianglePrelit";
  public const string FOLDTRI_TEXTURE_PRELIT_MATERIAL = "Materials/FoldTriangleTexturedPrelit";

  public const string FLATTRI_PRELIT_MATERIAL = "Materials/FlatTrianglePrelit";
  public const string FLATTRI_TEXTURE_PRELIT_MATERIAL = "Materials/FlatTriangleTexturedPrelit";
  public const string FLATTRI_AR_MATERIAL = "Materials/FlatTriangleAR";

  public const string UNLIT_MATERIAL = "Materials/unlitTri";
  public const string UNLIT_TEXTURE_MATERIAL = "Materials/unlitTriTextured";

  public const string REGIONEDGE_MATERIAL = "Materials/RegionEdge";
  public const string REGIONEDGE_TEXTURE_MATERIAL = "Materials/RegionEdgeTextured";

  [SerializeField] private PaletteTextureEntry[] _textures;
  /// <summary>
  /// When true, ColorCount and the lookups use _textures instead of _colors.
  /// </summary>
  [SerializeField] private bool _usesTexture = false;

  // Loaded material instances, these should be stored and destroyed as needed, but we don't have a level scene right now
  private Material _flatTriMaterial;
  private Material _flatTriTextureMaterial;
  private Material _foldTriMaterial;
  private Material _foldTriTextureMaterial;
  private Material _regionMaterial;

  private Material _regionTextureMaterial;

  // Holds the texture material instance for each level that uses one.
  private Material[] _flatTextureMaterials;
  private Material[] _foldTextureMaterials;
  private Material[] _regionTextureMaterials;

  public bool ARMode = false;
  public bool ForcePrelit = false;
  /// <summary>
  /// Fallback colour for indices past the end of the palette.
  /// </summary>
  private Color _brownColor = HexToColor.ToColor("B58E5F");

  private int ID_Texture;
  private int ID_TextureScale;
  private int ID_BaseColor;

  public delegate void PaletteControllerEvent();

  public event PaletteControllerEvent EventPaletteChanged;

  /// <summary>
  /// Six default colours used until SetPalette replaces them.
  /// </summary>
  [SerializeField] private Color[] _colors = new Color[] {HexToColor.ToColor("FAE8C2"), HexToColor.ToColor("F3D165"), HexToColor.ToColor("E74337"), HexToColor.ToColor("FAE8C2"), HexToColor.ToColor("F3D165"), HexToColor.ToColor("E74337")};

  [SerializeField] private Palette _palette;

  /// <summary>
  /// Counts texture entries for texture palettes, otherwise colours; a null array gives 0.
  /// </summary>
  public int ColorCount {
    get {
      if (!_usesTexture)
        return _colors != null ? _colors.Length : 0;
      else
        return _textures != null ? _textures.Length : 0;
    }
  }

  public int ActiveColor { get; private set; }

  public int Count { get; private set; }

  public bool Unlit { get; private set; }

  private static int _allPaletteNum = 0;

  /// <summary>
  /// Property IDs are resolved once here and reused by every SetMaterials call.
  /// </summary>
  public void Init(bool unlit = false) {
    ID_Texture = Shader.PropertyToID("_Texture");
    ID_TextureScale = Shader.PropertyToID("_TextureScale");
    ID_BaseColor = Shader.PropertyToID("_BaseColor");

    _allPaletteNum++;
    Unlit = unlit;

    // if we're unlit, use the prelit fold material to avoid shading.
    ForcePrelit = unlit;
    // Starts on index 1, the default colour.
    ActiveColor = 1;

    SetMaterials();
  }

  /// <summary>
  /// Only flips the flag; materials are not reloaded until the next Init or SetPalette.
  /// </summary>
  public void SetLit() {
    Unlit = false;
  }

  public void SetUnlit() {
    Unlit = true;
  }

  // Call this to update the palette to one not the scene's original.
  public void SetPalette(Palette palette) {
    // The palette must be non-null; all of its fields are read straight away.
    _palette = palette;
    _usesTexture = palette.UsesTexture;
    _colors = _palette.Colors;
    _textures = _palette.Textures;
    SetMaterials();
    
    if (EventPaletteChanged != null)
      EventPaletteChanged();
  }

  public string GetPaletteName() {
    return _palette.Name;
  }

  public Palette GetPalette() {
    return _palette;
  }

  public bool GetUsesTexture() {
    return _usesTexture;
  }

  /// <summary>
  /// The array is null for non-texture palettes, so call this only for texture palettes with an
  /// index below ColorCount.
  /// </summary>
  public Material GetTextureFlatForIndex(int index) {
    return _flatTextureMaterials[index];
  }

  private PaletteTextureEntry _getTextureForIndex(int index) {
    // Non-texture palettes get an empty entry instead of indexing the texture array.
    if (!_usesTexture) return new PaletteTextureEntry();
    return _textures[index];
  }

  // Gets the palette's colour at the given index.
  public Color GetColourForIndex(int index) {
    // Checks run in order: negative gives black; with 6 colours, index 6 gives brown; texture
    // palettes give transparent; otherwise the colour.
    if (index < 0)
      return Color.black;

    if(_colors.Length <= index)
      return _brownColor;
    
    if (_usesTexture)
      return new Color(0, 0, 0, 0);
    return _colors[index];
  }

  // Gets an outline colour for faces of the color specified at the index.
  public Color GetEdgeColorForIndex(int index) {
    // Texture palettes use the entry's edge colour, or brown past the end; other cases fall
    // through, so a negative index gives black.
    if (_usesTexture && index >= 0)
    {
      if(_textures.Length <= index)
        return _brownColor;
      
      return _textures[index].EdgeColor;
    }
      
    return GetColourForIndex(index);
  }

  // Set the index of the color to use -1 is eraser, 0 is dark, 1 is default.
  public void SetActiveColourIndex(int index) {
    // No range check; -1 is the eraser.
    ActiveColor = index;
  }

  public Material GetRegionMaterial(int index) {
    // Texture palettes use the per-entry region material when the index is within the fold array;
    // all other cases use the shared region material.
    if (_usesTexture)
      if (_foldTextureMaterials.Length > index)
        return _regionTextureMaterials[index];

    return _regionMaterial;
  }

  public Material GetFoldTriMaterial() {
    return _foldTriMaterial;
  }

  public Material GetFlatTriMaterial() {
    return _flatTriMaterial;
  }

  public Material GetFoldTriMaterialForIndex(int index) {
    // A negative or out-of-range index falls back to the shared fold material.
    if (_usesTexture && index >= 0)
      if (_foldTextureMaterials.Length > index)
        return _foldTextureMaterials[index];

    return _foldTriMaterial;
  }
  
  private void SetMaterials() {
    if (!Unlit) {
      bool lowPower = AbstractSingleton<SaveLoadManager>.Instance.GetLowPowerMode();
      
      // AR takes precedence over low power and forced prelit; only the full-lit branch loads the
      // region edge material.
      if (ARMode) {
        _flatTriMaterial = Resources.Load<Material>(FLATTRI_AR_MATERIAL);
        _foldTriMaterial = Resources.Load<Material>(FOLDTRI_PRELIT_MATERIAL);
      } else if (lowPower || ForcePrelit) {
        _flatTriMaterial = Resources.Load<Material>(FLATTRI_PRELIT_MATERIAL);
        _foldTriMaterial = Resources.Load<Material>(FOLDTRI_PRELIT_MATERIAL);
      } else {
        _flatTriMaterial = Resources.Load<Material>(FLATTRI_MATERIAL);
        _foldTriMaterial = Resources.Load<Material>(FOLDTRI_MATERIAL);
        _regionMaterial = Resources.Load<Material>(REGIONEDGE_MATERIAL);
      }

      if (_usesTexture) {


        // Texture materials follow the same prelit choice; the region texture material is loaded
        // only when fully lit.
        if (lowPower || ForcePrelit) {
          _foldTriTextureMaterial = Resources.Load<Material>(FOLDTRI_TEXTURE_PRELIT_MATERIAL);
          _flatTriTextureMaterial = Resources.Load<Material>(FLATTRI_TEXTURE_PRELIT_MATERIAL);
        } else {
          _foldTriTextureMaterial = Resources.Load<Material>(FOLDTRI_TEXTURE_MATERIAL);
          _flatTriTextureMaterial = Resources.Load<Material>(FLATTRI_TEXTURE_MATERIAL);
          _regionTextureMaterial = Resources.Load<Material>(REGIONEDGE_TEXTURE_MATERIAL);
        }

        // All three arrays are sized to the texture count and rebuilt on every call.
        int count = ColorCount;
        _foldTextureMaterials = new Material[count];
        _flatTextureMaterials = new Material[count];
        _regionTextureMaterials = new Material[count];
        for (int i = 0; i < count; i++) {
          // Copies the loaded materials so each entry can hold its own texture without changing
          // the shared asset.
          Material foldTriMaterial = new Material(_foldTriTextureMaterial);
          Material flatTriMaterial = new Material(_flatTriTextureMaterial);
          PaletteTextureEntry toUse = _getTextureForIndex(i);
          foldTriMaterial.SetTexture(ID_Texture, toUse.Texture);
          flatTriMaterial.SetTexture(ID_Texture, toUse.Texture);

          // Scale takes x and y from the entry; z and w stay at 1.
          Vector4 scale = new Vector4(toUse.TextureScale.x, toUse.TextureScale.y, 1f, 1f);
          foldTriMaterial.SetVector(ID_TextureScale, scale);
          flatTriMaterial.SetVector(ID_TextureScale, scale);

          _foldTextureMaterials[i] = foldTriMaterial;
          _flatTextureMaterials[i] = flatTriMaterial;

          foldTriMaterial.SetColor(ID_BaseColor, toUse.EdgeColor);
          flatTriMaterial.SetVector(ID_BaseColor, toUse.EdgeColor);

          // Region copies are made only once a region texture material has been loaded.
          if (_regionTextureMaterial != null) {
            Material rTexMaterial = new Material(_regionTextureMaterial);
            rTexMaterial.SetTexture(ID_Texture, toUse.Texture);
            rTexMaterial.SetVector(ID_TextureScale, scale);
            rTexMaterial.SetVector(ID_TextureScale, scale);
            rTexMaterial.SetColor(ID_BaseColor, toUse.EdgeColor);
            _regionTextureMaterials[i] = rTexMaterial;
          }
        }
      } else {
        // Non-texture palettes drop the per-entry arrays, so index lookups fall back to the shared
        // materials.
        _foldTextureMaterials = null;
        _flatTextureMaterials = null;
        _regionTextureMaterials = null;
      }
    } else {
      // UNLIT (the region overlay proj)
      _flatTriMaterial = Resources.Load<Material>(UNLIT_MATERIAL);

      // Only the flat material and its per-entry copies are built here; fold and region materials
      // keep their previous values.
      if (_usesTexture) {
        // A texture material that is already set is kept, so the unlit one loads only when none
        // exists.
        if (_flatTriTextureMaterial == null) {
          _flatTriTextureMaterial = Resources.Load<Material>(UNLIT_TEXTURE_MATERIAL);
        }

        int count = ColorCount;
        _flatTextureMaterials = new Material[count];
        for (int i = 0; i < count; i++) {
          Material flatTriMaterial = new Material(_flatTriTextureMaterial);
          PaletteTextureEntry toUse = _getTextureForIndex(i);
          flatTriMaterial.SetTexture(ID_Texture, toUse.Texture);

          Vector4 scale = new Vector4(toUse.TextureScale.x, toUse.TextureScale.y, 1f, 1f);
          flatTriMaterial.SetVector(ID_TextureScale, scale);

          _flatTextureMaterials[i] = flatTriMaterial;

          // The edge colour sets the base colour, as in the lit branch.
          flatTriMaterial.SetVector(ID_BaseColor, toUse.EdgeColor);
        }
      }
    }
  }
}
