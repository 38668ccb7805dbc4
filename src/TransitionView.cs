/*
 * Animates one triangle tile folding over onto its neighbour. A pivot object turns from 0 to 180
 * degrees about an axis in its own plane and carries two triangle meshes, one for the destination
 * tile and one for the source tile, plus an optional thickness strip. Awake builds the child
 * objects once. Init binds them to a Transition, builds the meshes, places them through
 * InitTransition and colours them through SetColor. After that the Transition drives the view: its
 * percentage event sets rotation, depth and visible faces, and its ended event unsubscribes and
 * hands the view to PuzzleTilesView for deletion.
 */
using System;
using UnityEngine;
using KamiModel;
using UnityEngine.SceneManagement;

public class TransitionView : MonoBehaviour
{
	// SCENE references
	private PuzzleTilesView _tilesView;
	// DATA references
	private PaletteController _paletteController;
	/// <summary>
	/// Transition being followed; null before Init and after it ends, and compared against event
	/// senders to ignore other transitions.
	/// </summary>
	private Transition _transition;
	// TRANSITIONCIRCLE references
	private Transform _tile;
	/// <summary>
	/// Child at array index 0, which holds the destination tile's mesh.
	/// </summary>
	private Transform _backTile;
	/// <summary>
	/// Holder between the pivot and both tiles; UpdateTransition slides it along local Z to offset
	/// the folding tiles in depth.
	/// </summary>
	private Transform _innerDepth;
	/// <summary>
	/// Exists only outside low power mode, so every use checks for null.
	/// </summary>
	private Transform _edgeMesh;
	private MeshRenderer _edgeMeshRenderer;

	private MeshFilter[] _meshFilters;
	private MeshRenderer[] _meshRenderers;
	/// <summary>
	/// Rotation axis in pivot-local space, chosen per direction in InitTransition.
	/// </summary>
	private Vector3 _axis;
	private int _color;
	private int _layer;
	/// <summary>
	/// Meshes owned by this view and destroyed on the next Init; the suffix is the Side of the tile
	/// each was built from.
	/// </summary>
	private Mesh _triMeshSide0;
	private Mesh _triMeshSide1;
	private Mesh _edgeMeshMesh;

	/// <summary>
	/// In AR scenes both faces stay visible for the whole fold.
	/// </summary>
	private bool _isAR;
	/// <summary>
	/// Set when the source colour is negative; it stops UpdateTransition from toggling the two tile
	/// renderers.
	/// </summary>
	private bool _hasCustomVisibility;


	/// <summary>
	/// Thickness used by the edge mesh and the depth slide: 0.018 normally, 0 in low power mode.
	/// </summary>
	private float depth = 1f;
	void Awake ()
	{
		// AR mode is detected only from the active scene's name.
		_isAR = SceneManager.GetActiveScene ().name.Contains ("KamiAR");

		_meshFilters = new MeshFilter[2];
		_meshRenderers = new MeshRenderer[2];
		_layer = LayerMask.NameToLayer ("PuzzleTiles");


		var innerDepthGO = new GameObject ("depth");
		_innerDepth = innerDepthGO.transform;
		_innerDepth.parent = transform;

		// Identity pose, so at rest the holder coincides with the pivot.
		_innerDepth.localPosition = Vector3.zero;
		_innerDepth.localRotation = Quaternion.identity;
		_innerDepth.localScale = Vector3.one;

		bool isLowPower = SaveLoadManager.Instance.GetLowPowerMode ();
		if (isLowPower == false) {
			// Must be set before GenerateEdgeMesh, which reads depth.
			depth = 0.018f;

			var edgeMeshGO = new GameObject ("edge");
			_edgeMeshMesh = GenerateEdgeMesh ();
			var edgeMeshFilter = edgeMeshGO.AddComponent<MeshFilter> ();
			edgeMeshFilter.sharedMesh = _edgeMeshMesh;
			edgeMeshGO.layer = _layer;
			_edgeMeshRenderer = edgeMeshGO.AddComponent<MeshRenderer> ();
			_edgeMesh = edgeMeshGO.transform;
			_edgeMesh.parent = _innerDepth;

			_edgeMesh.localPosition = Vector3.zero;
			_edgeMesh.localRotation = Quaternion.identity;
			_edgeMesh.localScale = Vector3.one;

			_edgeMeshRenderer.sharedMaterial = Resources.Load<Material> ("Materials/EdgeTexture");
			_edgeMeshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
		} else {
			depth = 0f;
		}

		// Neither tile is parented yet; InitTransition places and parents them.
		_backTile = GenerateTile (0);
		_tile = GenerateTile (1);
	}


	/// <summary>
	/// Builds two quads along the triangle edges from (0,0) and from (-1,0) to
	/// (-0.5,-EQ_TRI_HEIGHT). Z runs from -depth to 2*depth, so with depth 0.018 it spans -0.018 to
	/// 0.036. U is 1 at the front and 0 at the back. V runs along the edges, with a random offset
	/// o: o at (-1,0), 0.2+o at the lower corner and 0.4+o at (0,0).
	/// </summary>
	private Mesh GenerateEdgeMesh()
	{
		float bottom = 0f;
		float top = 1f;

		// Random per view, so separate views sample different stretches of the edge texture.
		float uvOffset = UnityEngine.Random.value;

		float __s = 0.5f;

		float __d = 0.4f;

		float offsetZ = depth * 1f;

		int c = 0;

		Vector3 [] vertices = new Vector3[8];
		Vector2 [] uvs = new Vector2[8];

		vertices[c] = new Vector3(0 - __s, -TriangleUtils.EQ_TRI_HEIGHT, 0 - offsetZ);
		uvs[c] = new Vector2 (top, __d * 0.5f + uvOffset);
		c++;

		vertices[c] = new Vector3(0 - __s, -TriangleUtils.EQ_TRI_HEIGHT, depth + offsetZ); 
		uvs[c] = new Vector2 (bottom, __d * 0.5f + uvOffset);
		c++;

		vertices[c] = new Vector3(0, 0, 0 - offsetZ);
		uvs[c] = new Vector2 (top, __d * 1f + uvOffset);
		c++;

		vertices[c] = new Vector3(0, 0, depth  + offsetZ);  
		uvs[c] = new Vector2 (bottom, __d * 1f + uvOffset);
		c++;

		vertices[c] = new Vector3(-1, 0, 0 - offsetZ);
		uvs[c] = new Vector2 (top, uvOffset); 
		c++;

		vertices[c] = new Vector3(-1, 0, depth + offsetZ);
		uvs[c] = new Vector2 (bottom, uvOffset);
		c++;

		// Vertices 6 and 7 repeat 0 and 1 so that the second quad has its own corner vertices;
		// RecalculateNormals then keeps the corner hard instead of averaging the two faces.
		vertices[c] = new Vector3(0 - __s, -TriangleUtils.EQ_TRI_HEIGHT, 0 - offsetZ);
		uvs[c] = new Vector2 (top, __d * 0.5f + uvOffset); 
		c++;

		vertices[c] = new Vector3(0 - __s, -TriangleUtils.EQ_TRI_HEIGHT, depth + offsetZ);
		uvs[c] = new Vector2 (bottom, __d* 0.5f + uvOffset); 
		c++;

		Mesh triangle = new Mesh ();
		triangle.vertices = vertices;
		triangle.uv = uvs;
		triangle.triangles = new int[]{ 0, 2, 1, 
										2, 3, 1,
										4, 6, 5,
										6, 7, 5 };
		triangle.RecalculateBounds ();
		triangle.RecalculateNormals ();
		return triangle;
	}

	/// <summary>
	/// Adds a mesh filter and renderer on the puzzle layer and stores them at the given array
	/// index.
	/// </summary>
	private Transform GenerateTile(int index)
	{
		GameObject div = new GameObject("TransitionTile");
		div.layer = _layer;
		_meshFilters[index] = div.AddComponent<MeshFilter> ();
		_meshRenderers[index] = div.AddComponent<MeshRenderer> ();

		return div.transform;
	}

	/// <summary>
	/// Can be called again on the same view; meshes from the previous call are destroyed first.
	/// </summary>
	public void Init(Transition transition, PuzzleTilesView tilesView, PaletteController paletteController)
	{
		TileLocation tileTo = transition.ToTile.TileLocation;
		TileLocation tileFrom = transition.FromTile.TileLocation;

		if (_meshFilters [0].mesh != null) {
			Destroy (_meshFilters [0].mesh);
		}
		if (_meshFilters [1].mesh != null) {
			Destroy (_meshFilters [1].mesh);
		}

		if (_triMeshSide0 != null) {
			Destroy (_triMeshSide0);
			_triMeshSide0 = null;
		}
		if (_triMeshSide1 != null) {
			Destroy (_triMeshSide1);
			_triMeshSide1 = null;
		}

		Mesh frontMesh;
		Mesh backMesh;
		// The front mesh is always the destination tile and the back mesh always the source tile;
		// Side only decides which field owns each.
		if (tileTo.Side == 0) {
			_triMeshSide0 = TriangleUtils.GenerateTriangleMesh (tileTo, false);
			frontMesh = _triMeshSide0;
			_triMeshSide1 = TriangleUtils.GenerateTriangleMesh (tileFrom, false);
			backMesh = _triMeshSide1;
		} else {
			_triMeshSide1 = TriangleUtils.GenerateTriangleMesh (tileTo, false);
			frontMesh = _triMeshSide1;
			_triMeshSide0 = TriangleUtils.GenerateTriangleMesh (tileFrom, false);
			backMesh = _triMeshSide0;
		}

		_tilesView = tilesView;
		_transition = transition;

		_meshFilters[0].mesh = frontMesh;
		_meshFilters[1].mesh = backMesh;

		_paletteController = paletteController;

		_meshRenderers [0].enabled = true;
		// Will be set by the SetColor
		_meshRenderers[0].sharedMaterial = _paletteController.GetFoldTriMaterial();
		_meshRenderers [1].sharedMaterial = _paletteController.GetFoldTriMaterial ();
			

		// InitTransition calls UpdateTransition directly with a null transition, so subscription
		// order does not affect the initial pose.
		transition.EventTransitionPercentage += UpdateTransition;
		transition.EventTransitionEnded += TransitionEnded;

		InitTransition();

		// Runs after InitTransition, so its enabling of the source face and the edge overrides
		// what UpdateTransition chose at 0 percent.
		SetColor (transition.ToColor, transition.FromColor);

		// Repeated here because UpdateTransition hides the destination face for hex positions only
		// when passed a real transition, and InitTransition passes null.
		if (transition.PositionInHex >= 0) {
			_meshRenderers [0].enabled = false;
		}
	}

	/// <summary>
	/// Colour arguments are 1-based: toColor 3 reads palette index 2. A negative fromColor hides
	/// the source face and the edge and freezes visibility toggling.
	/// </summary>
	private void SetColor(int toColor, int fromColor)
	{
		_hasCustomVisibility = false;
		if (fromColor < 0) {
			_hasCustomVisibility = true;
		}

		Color colorFrom = _paletteController.GetColourForIndex (fromColor-1);
		Color colorTo = _paletteController.GetColourForIndex (toColor-1);

		// Sets one colour per vertex, so the triangle meshes are expected to have three vertices.
		Color[] ftColors = new Color[3] { colorTo, colorTo, colorTo};
		_meshFilters [0].mesh.colors = ftColors;
		Color[] fromColors = new Color[3] { colorFrom, colorFrom, colorFrom };
		_meshFilters[1].mesh.colors = fromColors;

		_meshRenderers [1].enabled = fromColor >= 0;

		if (_edgeMeshRenderer != null) {
			_edgeMeshRenderer.enabled = fromColor >= 0;
		}

		Color edgeColorTo = _paletteController.GetEdgeColorForIndex (toColor -1);

		if (_edgeMeshMesh != null) {
			// Eight entries match the eight edge vertices; the edge takes the destination's edge
			// colour.
			Color[] edgeColours = new Color[8] { edgeColorTo, edgeColorTo, edgeColorTo,        
												edgeColorTo, edgeColorTo, edgeColorTo, 
												edgeColorTo, edgeColorTo};
			_edgeMeshMesh.colors = edgeColours;	
		}

		// Replaces the shared fold materials assigned in Init with per-colour ones.
		_meshRenderers[0].sharedMaterial = _paletteController.GetFoldTriMaterialForIndex (toColor - 1);
		_meshRenderers[1].sharedMaterial = _paletteController.GetFoldTriMaterialForIndex (fromColor - 1);
	}

	private void InitTransition()
	{
		var dir = _transition.Direction;

		transform.parent = _tilesView.transform;

		// For each direction this places the pivot on the source or destination tile, using row
		// Y+1 and side 0 for diagonals, and sets the hinge axis. It also turns the edge strip
		// about Z by 0, 180, 300, 120, 60 or 240 degrees.
		switch (dir) {
		case Direction.Up:
			TriangleUtils.ModifyTransform (_transition.FromTile.TileLocation, transform);
			_axis = new Vector3 (TriangleUtils.EQ_TRI_HEIGHT, 0, 0);

			if (_edgeMesh != null) {
				_edgeMesh.localRotation = Quaternion.identity;
				_edgeMesh.localPosition = Vector3.zero;
			}

			break;
		case Direction.Down:
			TriangleUtils.ModifyTransform (_transition.ToTile.TileLocation, transform);
			_axis = new Vector3 (-TriangleUtils.EQ_TRI_HEIGHT, 0, 0);


			if (_edgeMesh != null) {
				_edgeMesh.localRotation = Quaternion.AngleAxis (180f, new Vector3(0,0,1));
				_edgeMesh.localPosition = new Vector3 (-1, 0, 0);
			}

			break;
		case Direction.UpRight:
			TriangleUtils.ModifyTransform (new TileLocation(_transition.FromTile.TileLocation.X, _transition.FromTile.TileLocation.Y + 1, 0), transform);
			_axis = new Vector3 (0.5f, -TriangleUtils.EQ_TRI_HEIGHT, 0);

			if (_edgeMesh != null) {
				_edgeMesh.localRotation = Quaternion.AngleAxis (300f, new Vector3(0,0,1));
				_edgeMesh.localPosition = new Vector3 (0.5f, -TriangleUtils.EQ_TRI_HEIGHT, 0);
			}

			break;
		case Direction.DownLeft: // Flipped - Clockwise
			TriangleUtils.ModifyTransform (new TileLocation(_transition.ToTile.TileLocation.X, _transition.ToTile.TileLocation.Y + 1, 0), transform);
			_axis = new Vector3 (-0.5f, TriangleUtils.EQ_TRI_HEIGHT, 0);

			if (_edgeMesh != null) {
				_edgeMesh.localRotation = Quaternion.AngleAxis (120f, new Vector3(0,0,1));
				_edgeMesh.localPosition = new Vector3 (0, 0, 0);
			}
			break;
		case Direction.UpLeft: // Flipped - Clockwise
			TriangleUtils.ModifyTransform (new TileLocation(_transition.FromTile.TileLocation.X, _transition.FromTile.TileLocation.Y + 1, 0), transform);
			_axis = new Vector3 (0.5f, TriangleUtils.EQ_TRI_HEIGHT, 0);

			if (_edgeMesh != null) {
				_edgeMesh.localRotation = Quaternion.AngleAxis (60f, new Vector3(0,0,1));
				_edgeMesh.localPosition = new Vector3 (0, 0, 0);
			}
			break;
		case Direction.DownRight: // Flipped - Clockwise
			TriangleUtils.ModifyTransform (new TileLocation(_transition.ToTile.TileLocation.X, _transition.ToTile.TileLocation.Y + 1, 0), transform);
			_axis = new Vector3 (-0.5f, -TriangleUtils.EQ_TRI_HEIGHT, 0);

			if (_edgeMesh != null) {
				_edgeMesh.localRotation = Quaternion.AngleAxis (240f, new Vector3(0,0,1));
				_edgeMesh.localPosition = new Vector3 (-0.5f, -TriangleUtils.EQ_TRI_HEIGHT, 0);
			}

			break;
		}

		// Update the inner one
		_tile.parent = _tilesView.transform;
		TriangleUtils.ModifyTransform (_transition.FromTile.TileLocation, _tile);
		UpdateTransition (null, 0);
		_tile.parent = _innerDepth;



		// Update the other one
		_backTile.parent = _tilesView.transform;
		TriangleUtils.ModifyTransform (_transition.ToTile.TileLocation, _backTile);
		UpdateTransition (null, 1);
		_backTile.parent = _innerDepth;

		// Returns the pivot to its starting pose.
		UpdateTransition (null, 0);
	}

	/// <summary>
	/// Accepts null from InitTransition, or the bound transition. At 0.5, for example, the rotation
	/// is 90 degrees and depthpos is 0.5, so with depth 0.018 the holder sits at z -0.009. Its
	/// range is -0.1*depth at 0 to -0.9*depth at 1.
	/// </summary>
	private void UpdateTransition(Transition transition, float perc)
	{
		if (transition == null || _transition == transition) {
			
			float p = 180 * perc;
			transform.localRotation = Quaternion.AngleAxis (p, _axis);

			float depthpos = 0.1f + (perc) * 0.8f;
			_innerDepth.localPosition = new Vector3 (0, 0, -depth * (depthpos));

			if (!_hasCustomVisibility) {

				// Outside AR only the source face shows below 35 percent, only the destination
				// face above 65 percent, and both in between.
				if (_isAR == false && perc < 0.35f) {
					_meshRenderers [0].enabled = false;
					_meshRenderers [1].enabled = true;
				} else if (_isAR == false && perc > 0.65f) {
					_meshRenderers [0].enabled = true;
					_meshRenderers [1].enabled = false;
				} else {
					_meshRenderers [0].enabled = true;
					_meshRenderers [1].enabled = true;
				}
			}
			if (transition != null && transition.PositionInHex >= 0) {
				_meshRenderers [0].enabled = false;
			}
		}
	}

	/// <summary>
	/// Ignores end events from other transitions. It unsubscribes before asking the tiles view to
	/// delete this view.
	/// </summary>
	private void TransitionEnded(Transition transition)
	{
		if (_transition == transition) {
			RemoveTransitonEvents ();

			_tilesView.DeleteTransitionView (this);

			_transition = null;
		}
	}

	/// <summary>
	/// Clears _transition, so a second call does nothing.
	/// </summary>
	public void RemoveTransitonEvents()
	{
		if (_transition != null) {
			_transition.EventTransitionPercentage -= UpdateTransition;
			_transition.EventTransitionEnded -= TransitionEnded;	
			_transition = null;
		}

	}

	/// <summary>
	/// Unsubscribes from the transition and stops coroutines on this behaviour.
	/// </summary>
	void Destroy()
	{
		RemoveTransitonEvents ();
		StopAllCoroutines ();
	}

//  *** Generic !

	private int Forward(Direction direction)
	{
		// Returns 1 for DownRight and UpLeft, -1 for DownLeft and UpRight, and 0 for Up and Down.
		if (direction == Direction.DownRight || direction == Direction.UpLeft)
			return 1;
		else if (direction == Direction.DownLeft || direction == Direction.UpRight)
			return -1;
		else
			return 0;
	}

	private bool Up(Direction direction)
	{
		return direction == Direction.Up || direction == Direction.UpLeft || direction == Direction.UpRight;
	}

	private bool UpAngle(Direction direction)
	{
		return direction == Direction.UpLeft || direction == Direction.UpRight;
	}

	/// <summary>
	/// UpLeft and UpRight give 120 degrees about back or forward, and Up gives 180 about Y. The
	/// rest give 60 degrees about forward scaled by Forward, which is the zero vector for Down.
	/// </summary>
	private Quaternion PivotAngle(Direction direction)
	{
		if (UpAngle (direction))
			return Quaternion.AngleAxis (120, direction == Direction.UpRight ? Vector3.forward : Vector3.back);
		else if (direction == Direction.Up)
			return Quaternion.AngleAxis (180, Vector3.up); 
		else
			return Quaternion.AngleAxis (60, Vector3.forward * Forward (direction));
	}

	/// <summary>
	/// Shifts the position by one grid size or half size plus one grid height for Up, Down,
	/// DownLeft and UpRight; UpLeft and DownRight return pos unchanged.
	/// </summary>
	private Vector3 OffsetPosition(Direction direction, Vector3 pos)
	{
		float height = TriangleUtils.GRID_TRI_HEIGHT;
		float size = TriangleUtils.GRID_SIZE;

		switch (direction) {
		case Direction.Up:
			return new Vector3 (pos.x + size, pos.y, pos.z);
		case Direction.DownLeft:
			return new Vector3 (pos.x + size * 0.5f, pos.y + height, pos.z);
		case Direction.UpRight:
			return new Vector3 (pos.x - size * 0.5f, pos.y - height, pos.z);
		case Direction.Down:
			return new Vector3 (pos.x - size, pos.y, pos.z);
		default:
			return pos;
		}
	}
}
