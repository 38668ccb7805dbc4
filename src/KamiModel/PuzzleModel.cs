using System;
using System.Collections.Generic;
using UnityEngine;

namespace KamiModel
{
	/// <summary>
	/// Puzzle grid model.
	/// Contains a spatial hash for our hexagon grid.
	/// </summary>
	[Serializable]
	public class PuzzleModel
	{	
		// Enumerations
		enum HintMode { Invalid, ShowingHint, Ready };

		// Variables
		string							_name = "Empty Puzzle";
		int _retainCount;

		public bool						EditMode;

		// Input
		public bool						ViewInputsBlocked;

		// References
		public RegionManager			_regionManager;
		public Dictionary<TileLocation, Tile> LocationTiles;
		public bool						Cheated;

		// Managers
		public static TileNeighbourSide[] HexOrder = null;
		List<TakenMove>					_takenMoves;
		bool							_regionsEnabled;
		bool							_resetting;
		bool							_resetRegions;
		bool 							_moveLimitReached;
		float							_delayCheckComplete;
		int								_overLimitMoveCount;

		// Hints
		int _lastSeenHint; // The id of the last seen hint
		HintMode _hintMode;
		Region _activeHintRegion;
		int _activeHintColor;
		Action _hintCallback;
		int _hintsShown;
		LevelInfo _levelInfo;


		// Events
		public event TileEvent							EventTileCreated;
		public event TileEvent							EventMoveInvalid;
		public event TileEvent							EventMoveAlreadyColor;
		public event TileEvent							EventMoveStarted;
		public event TileEvent							EventTileUpdated;
		public event PuzzleEvent						EventMoveCountUpdated;
		public event PuzzleEvent						EventMoveOverLimitTaken;
		public event PuzzleCompleteEvent				EventPuzzleComplete;
		public event PuzzleTutorialEvent				EventShowEraseTutorial;
		public event RegionManager.RegionEvent			EventRegionAdded;
		public event RegionManager.RegionEvent			EventRegionRemoved;
		public event RegionManager.RegionChangeEvent	EventRegionChanged;
		public delegate void							TileEvent(TileLocation location, Tile tile, int color);
		public delegate void							PuzzleEvent(int moveCount);
		public delegate void							PuzzleCompleteEvent(int moveCount, float zoomTime, Vector3 localZoomPosition);
		public delegate void 							PuzzleTutorialEvent();

		// Methods
		/// <summary>
		/// Construct a new puzzle
		/// </summary>
		public PuzzleModel()
		{
		}

		/// <summary>
		/// Retain, use this during animation to make sure the model gets cleaned up after
		/// it's been cleared from memory
		/// </summary>
		public void Retain()
		{
			_retainCount++;
		}

		/// <summary>
		/// Release
		/// </summary>
		public void Release()
		{
			// A Release without a matching Retain drops the count to zero or below and destroys at
			// once. Every further Release calls OnDestroy again.
			_retainCount--;

			if (_retainCount <= 0)
			{
				OnDestroy();
			}
		}

		/// <summary>
		/// Get the name of this puzzle
		/// </summary>
		public string Name
		{
			get{ return _name; }
		}

		public TransitionManager TransitionManager { get; private set; }
		public ExitManager ExitManager { get; private set; }
		public ResetManager ResetManager { get; private set; }

		public bool Finished { get; private set; }


		/// <summary>
		/// Initialize this puzzle and its managers
		/// </summary>
		/// <param name="regionsEnabled">Whether regions are tracked.</param>
		public void Init(bool regionsEnabled = true)
		{
			// HexOrder is static and built only by the first Init. LEFT, BASE, RIGHT is repeated
			// twice so that indices taken modulo 6 cycle round a hexagon.
			if (HexOrder == null) {
				HexOrder = new TileNeighbourSide[] {
					TileNeighbourSide.LEFT,
					TileNeighbourSide.BASE,
					TileNeighbourSide.RIGHT,
					TileNeighbourSide.LEFT,
					TileNeighbourSide.BASE,
					TileNeighbourSide.RIGHT
			    };
			}


			_regionsEnabled = regionsEnabled;

			// Tiles are keyed through TileLocationComparer, so lookups do not rely on
			// TileLocation's own equality.
			LocationTiles = new Dictionary<TileLocation, Tile>(new TileLocationComparer());
			TransitionManager = new TransitionManager();
			TransitionManager.Init(this);
			_takenMoves = new List<TakenMove>();

			// _regionManager exists only when regions are enabled, and every other use checks
			// _regionsEnabled first.
			if (_regionsEnabled)
			{
				_regionManager = new RegionManager();
				_regionManager.EventRegionAdded += HandleRegionAdded;
				_regionManager.EventRegionRemoved += HandleRegionRemoved;
				_regionManager.EventRegionChanged += HandleRegionChanged;
			}

			this.ExitManager = new ExitManager();
			this.ResetManager = new ResetManager();

			// -1 means no hint seen yet, so IsReadyForHint accepts only index 0.
			_lastSeenHint = -1;
			_hintMode = HintMode.Ready;
		}

		/// <summary>
		/// Resets the tile info list, walking animating the tiles to their starting positions.
		/// </summary>
		/// <param name="tiles">Tiles.</param>
		/// <param name="isZoomingOut">If set to <c>true</c> is zooming out.</param>
		public void ResetTileInfoList(List<TileInfo> tiles, bool isZoomingOut)
		{
			_lastSeenHint = -1;

			Finished = false;
			_resetting = true;
			// When zooming out, UpdateModel skips the region refresh for the whole reset.
			_resetRegions = !isZoomingOut;

			// Reset animation length in seconds: 0.8 when zooming out, 1.1 otherwise.
			float duration = isZoomingOut ? 0.8f : 1.1f;
			this.ResetManager.Init(this, this.TransitionManager.ActiveQueue, tiles, duration);
			this.ResetManager.StartAnimation();
		}

		/// <summary>
		/// Sets the level info. Used for puzzles such as gradient.
		/// </summary>
		/// <param name="levelInfo">Level info.</param>
		public void SetLevelInfo(LevelInfo levelInfo)
		{
			// A null level or tile list is ignored, and the previous level info and colours stay.
			if(levelInfo == null || levelInfo.Tiles == null) return;

			_levelInfo = levelInfo;
			List<TileInfo> tiles = levelInfo.Tiles;

			// wipe color
			SetAllTileColor(0);

			// set colors
			for(int i = 0; i < tiles.Count; i++)
			{
                // The refresh is deferred for each tile and done once below. Tiles absent from the
                // list keep colour 0.
                SetTile(tiles[i].Location, tiles[i].Color, false);
			}

			// Refresh.
			RefreshRegions();

			_lastSeenHint = -1;
		}


		/// <summary>
		/// Sets all the tiles to a particular color.
		/// </summary>
		public void SetAllTileColor(int color)
		{
			foreach(KeyValuePair<TileLocation, Tile> item in LocationTiles) 
			{
				item.Value.SetColor(color);
			}
		}

		/// <summary>
		/// Gets the tile info list.
		/// </summary>
		/// <returns>The tile info list.</returns>
		public List<TileInfo> GetTileInfoList()
		{
			List<TileInfo> tiles = new List<TileInfo>();

			foreach(KeyValuePair<TileLocation, Tile> tile in LocationTiles) 
			{
				TileLocation loc = tile.Key;
				// Order follows dictionary enumeration, not grid position.
				tiles.Add(new TileInfo(loc.X, loc.Y, loc.Side, tile.Value.Color));
			}

			return tiles;
		}

		/// <summary>
		/// In case the user makes more moves than there are available, we still allow them to take a few
		/// over moves before they are forced to move on. It might be more appropriate to use entering the puzzle. 
		/// </summary>
		public void MoveLimitReached()
		{
			// From now on, every PerformMove call raises EventMoveOverLimitTaken with 0, 1, 2 and
			// so on, then returns without moving.
			_moveLimitReached = true;
			_overLimitMoveCount = 0;
		}

		/// <summary>
		/// Gets the tile count
		/// </summary>
		/// <returns>The tile count</returns>
		public int TileCount()
		{
			return LocationTiles.Count;
		}

		/// <summary>
		/// Releases references and ends references
		/// </summary>
		public void OnDestroy()
		{
			if (_regionManager != null)
			{
				_regionManager.EventRegionAdded -= HandleRegionAdded;
				_regionManager.EventRegionRemoved -= HandleRegionRemoved;
				_regionManager.OnDestroy();
				_regionManager = null;
			}

			if (this.TransitionManager != null)
			{
				this.TransitionManager.OnDestroy();
				this.TransitionManager = null;
			}

			if (this.ExitManager != null)
			{
				this.ExitManager.OnDestroy();
				this.ExitManager = null;
			}

			if (this.ResetManager != null)
			{
				this.ResetManager.OnDestroy();
				this.ResetManager = null;
			}

			// GetTileAt returns null from here on.
			LocationTiles = null;
		}

		/// <summary>
		/// Updates the model
		/// </summary>
		/// <param name="dt">Delta time</param>
		public void UpdateModel(float dt)
		{
			// Only one manager advances per frame: exit after completion, otherwise reset,
			// otherwise transitions.
			if (Finished)
			{
				if (this.ExitManager != null)
				{
					this.ExitManager.UpdateModel(dt);
				}
			}
			else if (_resetting)
			{
				if (this.ResetManager != null)
				{
					this.ResetManager.UpdateModel(dt);

					if (_regionsEnabled && _resetRegions)
					{
						_regionManager.Refresh();
					}
				}
			}
			else
			{
				// Combined waves on
				if (this.TransitionManager != null)
				{
					this.TransitionManager.UpdateModel(dt);
				}

				// Results in some false positives
				// could modify the transition manager and region manager to do more calcs.
				// There is probably a much better way. We just need to be aware of whether
				// or not we think we have a region and keep a counter.
				if (_regionsEnabled)
				{
					_regionManager.Refresh();
				}
			}

			// This runs in every state. A delay of 0.1 at 60 frames per second reaches
			// CheckComplete about six frames later.
			if (_delayCheckComplete > 0)
			{
				_delayCheckComplete -= dt;
				if (_delayCheckComplete <= 0)
				{
					CheckComplete();
				}
			}
		}

		/// <summary>
		/// Sets the cell at the given grid location
		/// </summary>
		/// <param name="location">The tile location</param>
		/// <param name="color">Color index</param>
		public Tile SetTile(TileLocation location, int color, bool autoRegionRefresh = true)
		{
			// Out-of-bounds locations return null and raise no event.
			if(!TriangleUtils.CheckLocationInBounds(location)) return null;

			Tile tile = null;

			if (LocationTiles.ContainsKey(location))
			{
				tile = LocationTiles[location];
				tile.SetColor(color);

				if (_regionsEnabled)
				{
					_regionManager.InvalidateRegionFor(tile);
				}

				if (EventTileUpdated != null)
					EventTileUpdated(location, tile, color);
			}
			else
			{
				tile = new Tile();
				tile.Init(location, color);
				LocationTiles.Add(location, tile);

				if (_regionsEnabled)
				{
					_regionManager.AddTile(tile);
				}

				if (EventTileCreated != null)
					EventTileCreated(location, tile, color);

				// New tiles are linked to neighbours only after EventTileCreated has fired.
				SetFirstNeighbours(tile, location);
			}

			// Pass false to batch many changes and refresh once afterwards.
			if (_regionsEnabled && autoRegionRefresh)
			{
				_regionManager.Refresh();
			}

			return tile;
		}

		/// <summary>
		/// Performs the edit.
		/// </summary>
		/// <returns><c>true</c>, if edit was performed, <c>false</c> otherwise.</returns>
		/// <param name="location">Location.</param>
		/// <param name="color">Color.</param>
		/// <param name="last">If set to <c>true</c> last.</param>
		public bool PerformEdit(TileLocation location, int color, bool last = false)
		{
			if(!TriangleUtils.CheckLocationInBounds(location)) return false;

			// during hints, you can't erase/paint so just fail here
			if (_hintMode == HintMode.ShowingHint) 
			{
				// The final edit of a gesture ends hint mode and runs the hint callback, but the
				// edit itself is still refused.
				if (last) 
				{
					CompleteHintMode();
				}

				return false;
			}

			SingletonPrefab<Tutorial>.Instance.CompleteStep(TutorialStep.WorkshopColourIn);

			// Colour 0 means erase.
			if (color == 0)
			{
				return PerformDelete(location);
			}

			// if its already the color, don't count it
			if (LocationTiles.ContainsKey(location))
			{
				Tile startTile = LocationTiles[location];

				int startColor, startSide;
				// The check uses the colour the tile will end with once pending transitions
				// finish. Repainting to that colour is refused and not counted.
				TransitionManager.FinalEditInfo(startTile, out startColor, out startSide);
				if (startColor == color)
				{
					return false;
				}
				else 
				{
					// Reset the hints if the user edits a tile.
					// This prevents tiles being blocked, though they should ideally be recalculated to try
					// and find another solution.
					_lastSeenHint = -1;
				}
			}

			int closest = int.MaxValue;
			Tile closestTile = null;
			int closestColor = 0;

			// Sides are shuffled, so neighbours with equal startSide win in random order.
			TileNeighbourSide[] shuffledSides = Tile.GetShuffledSides();

			// find the closest transition that is the same color and valid to unlock
			for (int i = 0; i < shuffledSides.Length; ++i)
			{
				Tile t = GetTileNeighbour(location, shuffledSides[i]);
				// First choice is a neighbour whose final colour already matches, with the
				// smallest startSide.
				if (t != null && t.CheckValidIncomingChain(location, 30))
				{
					int startColor, startSide;
					TransitionManager.FinalEditInfo(t, out startColor, out startSide);
					if (startColor == color)
					{
						if (closest > startSide)
						{
							closest = startSide;
							closestTile = t;
							closestColor = startColor;
						}
					}
				}
			}
			
			// we didn't find a valid closest match, so look for non-matching colors to feed
			if (closestTile == null)
			{
				// Fallback is any coloured neighbour, still ranked by smallest startSide.
				for (int i = 0; i < shuffledSides.Length; ++i)
				{
					Tile t = GetTileNeighbour(location, shuffledSides[i]);
					if (t != null && t.Color != 0 && t.CheckValidIncomingChain(location, 30))
					{
						int startColor, startSide;
						TransitionManager.FinalEditInfo(t, out startColor, out startSide);
						if (closest > startSide)
						{
							closest = startSide;
							closestTile = t;
							closestColor = startColor;
						}
					}
				}
			}

			// could not find a transition in to even try changing
			// so just set the tile as is
			if (closestTile == null)
			{
				// With no neighbour to spread from, the tile is set directly, with a region
				// refresh.
				SetTile(location, color);
			}
			else 
			{
				Tile endTile = null;
				if (LocationTiles.ContainsKey(location))
				{
					endTile = LocationTiles[location];
				}
				else 
				{
					// A blank colour 0 tile is created for the transition to flow into. Unlike
					// SetTile, it links neighbours before EventTileCreated.
					endTile = new Tile();
					endTile.Init(location, 0);
					LocationTiles.Add(location, endTile);

					if (_regionsEnabled)
					{
						_regionManager.AddTile(endTile);
					}

					SetFirstNeighbours(endTile, location);

					if (EventTileCreated != null)
						EventTileCreated(location, endTile, 0);
				}

				TransitionManager.StartTransitionInEditor(closestTile, endTile, color, closestColor);
			}

			// Fires on every successful edit that leaves exactly six tiles, not only the one that
			// reaches six.
			if (LocationTiles.Count == 6 && EventShowEraseTutorial != null)
			{
				EventShowEraseTutorial();
			}

			return true;
		}

		/// <summary>
		/// Deletes a tile if it's at the given location
		/// Also does a region refresh
		/// </summary>
		public bool PerformDelete(TileLocation location)
		{
			if (LocationTiles.ContainsKey(location))
			{
				Tile tile = LocationTiles[location] as Tile;
				if (tile != null)
				{
					// Neighbour links go first, then the dictionary entry and region, and
					// tile.OnDestroy runs last.
					tile.DeleteNeighbours();
					LocationTiles.Remove(location);

					if (_regionsEnabled)
					{
						_regionManager.RemoveTile(tile);
					}

					tile.OnDestroy();

					if (_regionsEnabled)
					{
						_regionManager.Refresh();
					}

					return true;
				}
			}

			return false;
		}


		/// <summary>
		/// Perform an outward wave from the given grid location.
		/// This will change all the tiles from that location outward
		/// and restart the puzzle
		/// </summary>
		/// <param name="location">The start location of the wave</param>
		/// <param name="color">The color of the wave</param>
		public void PerformMove(TileLocation location, int color)
		{
			// Raised before any other check, so once the limit is reached even taps on empty or
			// blocked positions are counted here.
			if (_moveLimitReached && EventMoveOverLimitTaken != null)
			{
				EventMoveOverLimitTaken(_overLimitMoveCount++);
			}

			// Check we're not in the middle of animating or something
			if (ViewInputsBlocked || Finished || color == 0 || _resetting || _moveLimitReached)
			{
				return;
			}

			if (!LocationTiles.ContainsKey(location))
			{
				if (EventMoveInvalid != null)
				{
					// Wasn't a valid position
					EventMoveInvalid(location, null, color);
				}
				return;
			}

			// Tell the level info that a reset was made.
			if (_takenMoves.Count == 0 && _levelInfo != null) 
			{
				// Only the first move of an attempt, when no moves are recorded yet, counts as a
				// reset.
				_levelInfo.IncrementResets();
			}

			Tile tile = LocationTiles[location];

			// A tile still changing from an earlier wave cannot start a new one.
			if(!tile.FreeFromTransitions())
			{
				if (EventMoveInvalid != null)
				{
					EventMoveInvalid(location, tile, color);
				}
				return;
			}

			if (tile.Color == color)
			{
				if (EventMoveAlreadyColor != null)
				{
					// Move invalid because the tapped tile is already color
					// This is a separate event used by fx only
					EventMoveAlreadyColor(location, tile, color);
				}
				return;
			}

			bool hintCompleteSkip = false;
			// While a hint shows, a move is accepted only inside the hint region with the hint
			// colour. Any other tap returns silently, with no event.
			if (_hintMode == HintMode.ShowingHint) 
			{
				// The move only completes if the user moves into the correct region.
				if (tile.TheRegion == _activeHintRegion) 
				{
					HintManager hintManager = GameObject.FindObjectOfType<HintManager>();
					int hintColour = hintManager.GetActiveColour();
					// The colour compared is the hint manager's active colour, not the colour
					// passed in.
					if (hintColour == _activeHintColor) 
					{
						CompleteHintMode();

						// This prevents the standard complete call invoking twice.
						hintCompleteSkip = true;
					}
					else 
					{
						return;
					}
				}
				else 
				{
					return;
				}
			}

			if (EventMoveStarted != null)
			{
				EventMoveStarted(location, tile, color);
			}

			this.TransitionManager.StartWaveOn(tile, color);
			// A move is recorded only after its wave starts, so rejected taps never count.
			_takenMoves.Add(new TakenMove(location, color));

			EventMoveCountUpdated(GetMovesTakenCount());

			SingletonPrefab<Tutorial>.Instance.CompleteStep(TutorialStep.FillArea);
			SingletonPrefab<Tutorial>.Instance.CompleteStep(TutorialStep.FillAreaLower);
			SingletonPrefab<OverlayManager>.Instance.CloseDismissable();

			// Only CompleteHintMode and Init set Ready again. Until then, IsReadyForHint returns
			// false for every index.
			if(_hintMode == HintMode.Ready && !hintCompleteSkip)
			{
				// There is a hint active but this
				// wasn't a move made after the hint was shown so mark it as invalid
				// so it doesn't count
				_hintMode = HintMode.Invalid;
			}

			RefreshRegions();
		}

		/// <summary>
		/// Flashes a region when the given tile is tapped on.
		/// </summary>
		/// <param name="location">Tile location.</param>
		/// <param name="perc">Percentage to flash region.</param>
		public void FlashFadeRegion(TileLocation location, float perc) {
			// The location must hold a tile, and regions must be enabled.
			_regionManager.HighlightRegionForTile(LocationTiles[location], perc);
		}

		/// <summary>
		/// Flashes a region.
		/// </summary>
		/// <param name="region">Region.</param>
		/// <param name="perc">Percentage.</param>
		public void FlashFadeRegion(Region region, float perc) {
			_regionManager.HighlightRegion(region, perc);
		}

		/// <summary>
		/// Refreshs the regions. This allows the puzzle to count tiles in regions. 
		/// </summary>
		public void RefreshRegions()
		{
			if (_regionsEnabled)
			{
				_regionManager.Refresh();
			}
		}
		
		/// <summary>
		/// Initialization of the hexagon grid
		/// </summary>
		/// <param name="tile">The tile to set neighbours on, typically orientation A at Y of 0</param>
		/// <param name="location">The location of the tile we're setting neighbours for</param>
		public void SetFirstNeighbours(Tile tile, TileLocation location)
		{
			tile.SetNeighbour(GetTileNeighbour(location, TileNeighbourSide.BASE), TileNeighbourSide.BASE);
			tile.SetNeighbour(GetTileNeighbour(location, TileNeighbourSide.LEFT), TileNeighbourSide.LEFT);
			tile.SetNeighbour(GetTileNeighbour(location, TileNeighbourSide.RIGHT), TileNeighbourSide.RIGHT);
		}

		/// <summary>
		/// Gets the tile neighbour.
		/// </summary>
		/// <returns>The tile neighbour.</returns>
		/// <param name="location">Location.</param>
		/// <param name="side">Side.</param>
		public Tile GetTileNeighbour(TileLocation location, TileNeighbourSide side)
		{
			// For example, up tile (3,2,0) has base (3,1,1), left (2,2,1) and right (3,2,1). Down
			// tile (3,2,1) has base (3,3,0), left (4,2,0) and right (3,2,0). A Side other than 0
			// or 1 gives null.
			if (location.Side == 0) // Pointing up
			{
				switch (side)
				{
				// check the base neighbours
				case TileNeighbourSide.BASE:
				{
					return GetTileAt(new TileLocation(location.X, location.Y - 1, 1));
				}
				// check the left neighbours
				case TileNeighbourSide.LEFT:
				{
					return GetTileAt(new TileLocation(location.X - 1, location.Y, 1));
				}
				// check the right neighbours
				case TileNeighbourSide.RIGHT:
				{
					return GetTileAt(new TileLocation(location.X, location.Y, 1));
				}
				}
			}
			else if (location.Side == 1) // Pointing down
			{
				
				switch (side)
				{
				case TileNeighbourSide.BASE:
				{
					return GetTileAt(new TileLocation(location.X, location.Y + 1, 0));
				}
				case TileNeighbourSide.LEFT:
				{
					return GetTileAt(new TileLocation(location.X + 1, location.Y, 0));
				}
				case TileNeighbourSide.RIGHT:
				{
					return GetTileAt(new TileLocation(location.X, location.Y, 0));
				}
				}
			}

			return null;
		}

		/// <summary>
		/// Gets the tile at the provided cell coordinates
		/// </summary>
		public Tile GetTileAt(TileLocation location)
		{
			if (LocationTiles == null)
				return null;
			
			return LocationTiles.ContainsKey(location) ? LocationTiles[location] as Tile : null;
		}

		/// <summary>
		/// Gets the move count
		/// </summary>
		public int GetMovesTakenCount()
		{
			return _takenMoves.Count;
		}


		/// <summary>
		/// Get the list of all taken move sequences for the puzzle to be completed
		/// </summary>
		public List<TakenMove> GetTakenMoves()
		{
			// Returns the internal list, not a copy.
			return _takenMoves;
		}


		/// <summary>
		/// Updates the region. If not all the colors are in the same region, we know we are
		/// not complete yet, there for we can skip recursing the graph
		/// </summary>
		void CheckComplete()
		{
			// if we have locked view in while a move happens, don't count the region, but check it again till later
			if (ViewInputsBlocked)
			{
				// Retries every 0.01 seconds until input is unblocked.
				_delayCheckComplete = 0.01f;
				return;
			}

			_delayCheckComplete = 0;

			if (IsComplete())
			{
				if (!Finished)
				{
					Finished = true;
					this.ExitManager.Init(this);
				}

				// IsComplete is false once Finished is set, so this runs at most once until a
				// reset clears Finished.
				SendPuzzleCompleteEvent();
			}
		}

		/// <summary>
		/// Determines whether this instance is complete.
		/// </summary>
		/// <returns><c>true</c> if this instance is complete; otherwise, <c>false</c>.</returns>
		public bool IsComplete()
		{
			// Always false with regions disabled, in edit mode, or after finishing.
			return _regionsEnabled && !EditMode && !Finished && _regionManager.CheckAllOneColor();
		}

		/// <summary>
		/// Sends the puzzle complete event.
		/// </summary>
		public void SendPuzzleCompleteEvent()
		{
			if (EventPuzzleComplete != null)
				EventPuzzleComplete(GetMovesTakenCount(), this.ExitManager.WantedDuration, this.ExitManager.TileFinalZoom);

			// Requires _levelInfo to be set.
			bool beatableLevel = _levelInfo.Type != LevelType.ARHuntA &&
				_levelInfo.Type != LevelType.Story &&
				_levelInfo.Type != LevelType.LocalWorkshop &&
				_levelInfo.Type != LevelType.AdminEdit;
			
			// if they beat the # of moves AND haven't cheated, award the level as beaten
			if (!Cheated && beatableLevel && _takenMoves.Count < _levelInfo.MoveCount)
			{
				SaveLoadManager saveLoadManager = AbstractSingleton<SaveLoadManager>.Instance;
				saveLoadManager.BeatUserLevel(_levelInfo, _takenMoves);
			} 
		}

		/// <summary>
		/// Gets the last seen hint.
		/// </summary>
		/// <returns>The last seen hint.</returns>
		public int GetLastSeenHint() 
		{
			return _lastSeenHint;
		}

		/// <summary>
		/// Determines whether this instance is ready for hint the specified index.
		/// </summary>
		/// <returns><c>true</c> if this instance is ready for hint the specified index; otherwise, <c>false</c>.</returns>
		public bool IsReadyForHint(int index) 
		{
			// Hints go in order, so index must be exactly one past the last seen.
			return _hintMode == HintMode.Ready && _lastSeenHint == (index - 1);
		}

		/// <summary>
		/// Sets the hint mode. This is used when a hint is showing and prevents the user doing certain actions.
		/// </summary>
		/// <param name="hintTile">Hint tile.</param>
		/// <param name="color">Color.</param>
		/// <param name="hintIndex">Hint index.</param>
		/// <param name="moveCompleteCallback">Move complete callback.</param>
		public void SetHintMode(TileLocation hintTile, int color, int hintIndex, Action moveCompleteCallback) 
		{
			// hintTile must hold a tile. Its region at this moment becomes the target that
			// PerformMove checks.
			Region region = LocationTiles[hintTile].TheRegion;

			_lastSeenHint = hintIndex;
			_hintMode = HintMode.ShowingHint;
			_activeHintRegion = region;
			_activeHintColor = color;
			_hintCallback = moveCompleteCallback;
		}

		private void CompleteHintMode() 
		{
			// The mode resets before the callback, so the callback can start the next hint.
			_hintMode = HintMode.Ready;
			_activeHintRegion = null;

			if (_hintCallback != null) 
			{
				_hintCallback();
			}
		}

		/// <summary>
		/// Counts the tiles of color.
		/// </summary>
		/// <returns>The tiles of color.</returns>
		/// <param name="index">Index.</param>
		public int CountTilesOfColor(int index) 
		{
			return _regionsEnabled ? _regionManager.CountTilesOfColor(index) : 0;
		}

		#region Events
		
		/// <summary>
		/// Each region change restarts the 0.1 second delay, so completion is checked 0.1 seconds
		/// after the last change.
		/// </summary>
		void HandleRegionChanged()
		{
			// Delay is used to make sure the outtro tiles are reset before counting regions.
			_delayCheckComplete = 0.1f;

			if(EventRegionChanged != null)
				EventRegionChanged();
		}

		void HandleRegionAdded(Region region)
		{
			if(EventRegionAdded != null)
				EventRegionAdded(region);
		}

		void HandleRegionRemoved(Region region)
		{
			if(EventRegionRemoved != null)
				EventRegionRemoved(region);
		}

		#endregion

	#region Wrapping
		/// <summary>
		/// Gets the tiles ordered from center of the puzzle.
		/// </summary>
		/// <returns>The tiles ordered from center.</returns>
		public List<Tile> _GetTilesOrderedFromCenter()
		{
			List<Tile> theList = new List<Tile>();
			Vector3 grid = TriangleUtils.GridToLocal(new Vector2(1, -0.5f));
			foreach (KeyValuePair<TileLocation, Tile> item in LocationTiles)
			{
				var t = item.Value;
				var tl = t.TileLocation;
				Vector2 grid2;
				if (tl.Side == 0)
				{
					// Each point lies inside its triangle: up tiles near the lower-left, down
					// tiles near the upper-right. Squared distance is enough for ordering. This
					// also overwrites DistFromCenter on every tile.
					grid2 = new Vector2(tl.X + 0.3f, tl.Y + 0.1f);
				}
				else
				{
					grid2 = new Vector2(tl.X + 0.7f, tl.Y + 0.9f);
				}
				t.DistFromCenter = (TriangleUtils.GridToLocal(grid2) - grid).sqrMagnitude;
				theList.Add(t);
			}

			// List.Sort is not stable, so tiles at equal distance come out in no fixed order.
			theList.Sort(delegate (Tile p1, Tile p2) { return p1.DistFromCenter.CompareTo(p2.DistFromCenter); });
			return theList;
		}

		private HexEndState _FillAllSlots(HexEndState found)
		{
			int k = 0;
			var loc = new TileLocation();

			int offset = found.HexStartOffset;
			Tile t = found.FullList[0];

			// Slot 0 is the start tile and slots 1 to 5 follow HexOrder. Any missing or negative
			// slot gets a colour -1 placeholder, created without a region refresh. If a
			// placeholder cannot be created because it is out of bounds, the next step returns
			// null.
			for (k = 1; k < 6; ++k) {
				if (t == null) {
					return null;
				}
				loc = t.GetNeighbourLocation(HexOrder[(k+offset)%6]);
				t = GetTileAt(loc);
				if (IsInvalidHexTile(t)) {
					t = SetTile(loc, -1, false);
				}
				found.FullList[k] = t;
			}
			// After filling, the hex always counts as six tiles.
			found.NumTiles = 6;
			return found;
		}

		private HexEndState _FindHex(HexEndState found, Tile starting, int target, bool allSides)
		{
			// Only up-pointing tiles can start a hex, always with offset 5.
			if (starting.TileLocation.Side == 0) {
				_FindHexFrom(found, starting, 5);
				if (found.NumTiles >= target) {
					// Accepted when every outward side is present, or when the caller no longer
					// requires it.
					if (found.AllSides || found.AllSides == allSides) {
						return _FillAllSlots(found);
					}
				}
			}
			return null;
		}

		public bool IsInvalidHexTile(Tile tile)
		{
			if (tile == null) {
				return true;
			}
			// Colour -1 marks placeholders made by the wrap search. Colour 0 tiles still count as
			// valid.
			if (tile.Color < 0) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// Walks up to six tiles around a hexagon from starting, taking each side from HexOrder
		/// shifted by listOffset. It stops at the first missing or negative-colour tile and leaves
		/// NumTiles at the count reached. found is reset first, so one instance can be reused
		/// across searches.
		/// </summary>
		private void _FindHexFrom(HexEndState found, Tile starting, int listOffset)
		{
			found.NumTiles = 0;
			found.NumUncolored = 0;
			found.HexStartOffset = listOffset;
			found.AllSides = true;

			Tile t = starting;
			
			if (IsInvalidHexTile(t)) {
				return;
			}
			// Each step also checks the neighbour two entries further along HexOrder. If that
			// neighbour is missing or a placeholder, AllSides is cleared, so the hex no longer
			// counts as fully surrounded.
			if (IsInvalidHexTile(t.GetNeighbour(HexOrder[(found.NumTiles + listOffset + 2) % 6]))) {
				found.AllSides = false;
			}
			found.FullList[found.NumTiles++] = t;

			t = t.GetNeighbour(HexOrder[(found.NumTiles + listOffset) % 6]);
			if (IsInvalidHexTile(t)) {
				return;
			}
			if (IsInvalidHexTile(t.GetNeighbour(HexOrder[(found.NumTiles + listOffset + 2) % 6]))) {
				found.AllSides = false;
			}
			found.FullList[found.NumTiles++] = t;

			t = t.GetNeighbour(HexOrder[(found.NumTiles + listOffset) % 6]);
			if (IsInvalidHexTile(t)) {
				return;
			}
			if (IsInvalidHexTile(t.GetNeighbour(HexOrder[(found.NumTiles + listOffset + 2) % 6]))) {
				found.AllSides = false;
			}
			found.FullList[found.NumTiles++] = t;

			t = t.GetNeighbour(HexOrder[(found.NumTiles + listOffset) % 6]);
			if (IsInvalidHexTile(t)) {
				return;
			}
			if (IsInvalidHexTile(t.GetNeighbour(HexOrder[(found.NumTiles + listOffset + 2) % 6]))) {
				found.AllSides = false;
			}
			found.FullList[found.NumTiles++] = t;

			t = t.GetNeighbour(HexOrder[(found.NumTiles + listOffset) % 6]);
			if (IsInvalidHexTile(t)) {
				return;
			}
			if (IsInvalidHexTile(t.GetNeighbour(HexOrder[(found.NumTiles + listOffset + 2) % 6]))) {
				found.AllSides = false;
			}
			found.FullList[found.NumTiles++] = t;

			t = t.GetNeighbour(HexOrder[(found.NumTiles + listOffset) % 6]);
			if (IsInvalidHexTile(t)) {
				return;
			}
			if (IsInvalidHexTile(t.GetNeighbour(HexOrder[(found.NumTiles + listOffset + 2) % 6]))) {
				found.AllSides = false;
			}
			found.FullList[found.NumTiles++] = t;
		}

		public HexEndState GetEndingMiddleTiles()
		{
			List<Tile> theList = _GetTilesOrderedFromCenter();

			HexEndState found = new HexEndState();
			int i = -1;
			int count = theList.Count;

			// 6 indicates all red flowing into surroundings.
			int target = 6;
			bool allTence = true;

			// check for larger mass first then reducing target
			while(target != 0) {
				i = -1;
				// Candidates are tried nearest the centre first, so the first match wins.
				while((++i) < count) {
					Tile t = theList[i];
					var result = _FindHex(found, t, target, allTence);
					if (result != null) {
						if (result.NumTiles >= target) {
							if (target < 6) {
								int actualCount = (6 - result.NumTiles);
								for (int k = actualCount - 1; k >= 0; --k) {
									var v = 6 - (k + 1);
									var j = (v - 1) % 6;

									var startOffset = ((j + result.HexStartOffset + 1) % 6);
									var loc = result.FullList[j].GetNeighbourLocation(HexOrder[startOffset]);
									var newTile = SetTile(loc, -1, false);
									result.FullList[result.NumTiles++] = newTile;
								}
							}
							return result;
						}
					}
				}
				target--;
				if (target <= 3 && allTence) {
					target = 6;
					allTence = false;
				}
			}
			return null;
		}

		public void StartWrapAnimation()
		{
			if (!Finished)
			{
				// Setting Finished stops moves and the other managers. Play runs whether or not
				// the exit was already initialised.
				Finished = true;
				this.ExitManager.Init(this);
			}
			this.ExitManager.Play();
		}

		#endregion
	}
}
