using System.Collections.Generic;
using UnityEngine;

namespace KamiModel
{
	/// <summary>
	/// Wraps a finished puzzle into the hexagon nearest its centre. Every other tile folds over
	/// onto its neighbour one step closer to the hexagon, outermost tiles first, and then the six
	/// hexagon tiles fold into the wrap (transitions with a PositionInHex). The plan is laid out on
	/// a timeline of _actualDuration seconds that plays in WantedDuration seconds of real time.
	/// </summary>
	public class ExitManager : TransitionManager
	{
		const float FOLD_STEP = 1f;
		const float FOLD_DURATION = 0.9f;
		const float HEX_STEP = 0.3f;
		const float MIN_DURATION = 1f;
		const float MAX_DURATION = 2.2f;

		PuzzleModel _puzzle;
		HexEndState _hex;
		List<ExitTransition> _plan;
		List<ExitTransition> _vanishing;
		List<TileLocation> _placeholders;

		AnimationCurve _timeCurve;

		bool _playing;
		float _wantedComplete;
		float _actualDuration;
		float _actualComplete;

		public float WantedDuration { get; private set; }
		/// <summary>
		/// Local tile-space position of the hexagon centre the puzzle wraps into.
		/// </summary>
		public Vector3 TileFinalZoom { get; private set; }
		public bool IsDone { get; private set; }

		public ExitManager()
		{
			LevelDirector director = Object.FindObjectOfType<LevelDirector>();
			if (director != null)
			{
				_timeCurve = director.ExitTimeCurve;
			}
		}

		/// <summary>
		/// Plans the wrap for the board as it stands. Nothing moves until Play.
		/// </summary>
		public new void Init(PuzzleModel puzzle)
		{
			base.Init(puzzle);

			_puzzle = puzzle;
			_plan = new List<ExitTransition>();
			_vanishing = new List<ExitTransition>();
			_playing = false;
			IsDone = false;
			_wantedComplete = 0f;
			_actualComplete = 0f;
			_actualDuration = 0f;

			if (puzzle == null || puzzle.LocationTiles == null || puzzle.LocationTiles.Count == 0)
			{
				TileFinalZoom = Vector3.zero;
				WantedDuration = MIN_DURATION;
				return;
			}

			// The search may add colour -1 placeholder tiles to complete the hexagon, so it runs
			// before the tiles are collected.
			_hex = puzzle.GetEndingMiddleTiles();

			List<Tile> roots = new List<Tile>();
			if (_hex != null)
			{
				for (int i = 0; i < 6; i++)
				{
					if (_hex.FullList[i] != null && !roots.Contains(_hex.FullList[i]))
					{
						roots.Add(_hex.FullList[i]);
					}
				}

				_hex.NumUncolored = 0;
				for (int i = 0; i < roots.Count; i++)
				{
					if (roots[i].Color <= 0)
					{
						_hex.NumUncolored++;
					}
				}
				TileFinalZoom = TriangleUtils.GridToLocal(TriangleUtils.GetHexCenter(_hex.FullList[0].TileLocation, _hex.HexStartOffset));
			}

			List<Tile> tiles = new List<Tile>(puzzle.LocationTiles.Values);
			_placeholders = new List<TileLocation>();
			for (int i = 0; i < tiles.Count; i++)
			{
				tiles[i].HasExitPlan = null;
				tiles[i].HasExitWrap = 999999f;
				if (puzzle.IsInvalidHexTile(tiles[i]))
				{
					_placeholders.Add(tiles[i].TileLocation);
				}
			}

			if (roots.Count == 0)
			{
				// No hexagon could be found, so the tile nearest the centre is the one everything
				// folds towards, and it vanishes last.
				List<Tile> ordered = puzzle._GetTilesOrderedFromCenter();
				roots.Add(ordered[0]);
				TileFinalZoom = TriangleUtils.GetLocalPosition(ordered[0].TileLocation);
			}

			// Breadth-first distances from the hexagon. Each tile remembers the neighbour it was
			// reached from, which is the tile it folds onto.
			Dictionary<Tile, int> depth = new Dictionary<Tile, int>();
			Dictionary<Tile, Tile> parent = new Dictionary<Tile, Tile>();
			Dictionary<Tile, TileNeighbourSide> parentSide = new Dictionary<Tile, TileNeighbourSide>();
			Queue<Tile> open = new Queue<Tile>();
			for (int i = 0; i < roots.Count; i++)
			{
				depth[roots[i]] = 0;
				open.Enqueue(roots[i]);
			}

			List<Tile> islandRoots = new List<Tile>();
			int maxDepth = 0;
			while (true)
			{
				while (open.Count > 0)
				{
					Tile tile = open.Dequeue();
					int d = depth[tile];
					TileNeighbourSide[] sides = Tile.GetShuffledSides();
					for (int s = 0; s < sides.Length; s++)
					{
						Tile neighbour = tile.GetNeighbour(sides[s]);
						if (neighbour != null && !depth.ContainsKey(neighbour))
						{
							depth[neighbour] = d + 1;
							parent[neighbour] = tile;
							// A neighbour across side s sees this tile across the same side.
							parentSide[neighbour] = sides[s];
							maxDepth = Mathf.Max(maxDepth, d + 1);
							open.Enqueue(neighbour);
						}
					}
				}

				// Islands not joined to the hexagon fold towards their own first tile, which then
				// vanishes with the hexagon.
				Tile unreached = null;
				for (int i = 0; i < tiles.Count; i++)
				{
					if (!depth.ContainsKey(tiles[i]))
					{
						unreached = tiles[i];
						break;
					}
				}
				if (unreached == null)
				{
					break;
				}
				depth[unreached] = 0;
				islandRoots.Add(unreached);
				open.Enqueue(unreached);
			}

			int finalColor = FinalColor(tiles);
			float hexStart = maxDepth * FOLD_STEP;

			for (int i = 0; i < tiles.Count; i++)
			{
				Tile tile = tiles[i];
				Tile target;
				if (!parent.TryGetValue(tile, out target))
				{
					continue;
				}

				float time = (maxDepth - depth[tile]) * FOLD_STEP;
				Transition transition = new Transition();
				transition.Init(this, tile.Color, Mathf.Max(target.Color, finalColor), tile, target, FOLD_DURATION, 0f, parentSide[tile]);
				AddPlan(tile, transition, time);
			}

			if (_hex != null)
			{
				TileLocation hexStartLocation = _hex.FullList[0].TileLocation;
				for (int k = 0; k < 6; k++)
				{
					Tile tile = _hex.FullList[k];
					Tile next = _hex.FullList[(k + 1) % 6];
					if (tile == null || next == null || tile == next)
					{
						continue;
					}

					Transition transition = new Transition();
					transition.Init(this, tile.Color, finalColor, tile, next, FOLD_DURATION, 0f, SideTowards(tile, next));
					transition.PositionInHex = TriangleUtils.PositionIsInHex(tile.TileLocation, hexStartLocation, _hex.HexStartOffset);
					AddPlan(tile, transition, hexStart + k * HEX_STEP);
				}
			}
			else
			{
				AddVanish(roots[0], hexStart);
			}

			for (int i = 0; i < islandRoots.Count; i++)
			{
				AddVanish(islandRoots[i], hexStart);
			}

			_actualDuration = hexStart + 5 * HEX_STEP + FOLD_DURATION;

			// Example: a board six steps deep gives a timeline of 8.4 s, played in about 1.5 s.
			WantedDuration = Mathf.Clamp(_actualDuration * 0.18f, MIN_DURATION, MAX_DURATION);
		}

		/// <summary>
		/// Starts the planned wrap. Calling it again while playing or after the end does nothing.
		/// </summary>
		public void Play()
		{
			if (_playing || IsDone || _plan == null)
			{
				return;
			}

			_playing = true;
			for (int i = 0; i < _plan.Count; i++)
			{
				Transition transition = _plan[i].TheTransition;
				transition.ReplaceDelay(_plan[i].Time);
				transition.Start();
				ActiveQueue.Add(transition);
			}
		}

		public override void UpdateModel(float dt)
		{
			if (!_playing || IsDone)
			{
				return;
			}

			_wantedComplete += dt;
			float common = _wantedComplete / WantedDuration;
			float timeMod = _timeCurve != null && _timeCurve.length > 0 ? _timeCurve.Evaluate(Mathf.Clamp01(common)) : Mathf.Clamp01(common);
			if (common >= 1f)
			{
				timeMod = Mathf.Max(timeMod, 1f);
			}

			float target = _actualDuration * timeMod;
			float actualDT = Mathf.Max(target - _actualComplete, 1f / 120f);
			_actualComplete += actualDT;

			base.UpdateModel(actualDT);

			for (int i = _vanishing.Count - 1; i >= 0; i--)
			{
				if (_vanishing[i].Time <= _actualComplete)
				{
					_vanishing[i].FromTile.SetColor(0);
					_vanishing.RemoveAt(i);
				}
			}

			if (ActiveQueue.Count == 0 && _vanishing.Count == 0)
			{
				_playing = false;
				IsDone = true;
				RemovePlaceholders();
			}
		}

		/// <summary>
		/// A tile is lifted off the board as its fold starts; from then on only its transition view
		/// shows it.
		/// </summary>
		public override void TransitionPassedDelay(Transition transition)
		{
			base.TransitionPassedDelay(transition);

			if (transition.FromTile != null)
			{
				transition.FromTile.SetColor(0);
			}
		}

		/// <summary>
		/// The tiles the hexagon search added to complete the hexagon are taken off the board
		/// again once the wrap is over.
		/// </summary>
		void RemovePlaceholders()
		{
			if (_placeholders == null || _puzzle == null || _puzzle.LocationTiles == null)
			{
				return;
			}

			for (int i = 0; i < _placeholders.Count; i++)
			{
				_puzzle.PerformDelete(_placeholders[i]);
			}
			_placeholders.Clear();
		}

		void AddPlan(Tile tile, Transition transition, float time)
		{
			ExitTransition exit = new ExitTransition();
			exit.FromTile = tile;
			exit.TheTransition = transition;
			exit.Time = time;
			tile.HasExitPlan = exit;
			tile.HasExitWrap = time;
			_plan.Add(exit);
		}

		void AddVanish(Tile tile, float time)
		{
			ExitTransition exit = new ExitTransition();
			exit.FromTile = tile;
			exit.Time = time;
			tile.HasExitPlan = exit;
			tile.HasExitWrap = time;
			_vanishing.Add(exit);
		}

		/// <summary>
		/// The colour the board was finished in: the most common colour above 0.
		/// </summary>
		static int FinalColor(List<Tile> tiles)
		{
			Dictionary<int, int> counts = new Dictionary<int, int>();
			int best = 0;
			int bestCount = 0;
			for (int i = 0; i < tiles.Count; i++)
			{
				int color = tiles[i].Color;
				if (color <= 0)
				{
					continue;
				}
				int count;
				counts.TryGetValue(color, out count);
				counts[color] = ++count;
				if (count > bestCount)
				{
					bestCount = count;
					best = color;
				}
			}
			return best;
		}

		static TileNeighbourSide SideTowards(Tile from, Tile to)
		{
			for (int i = 0; i < 3; i++)
			{
				if (from.GetNeighbour((TileNeighbourSide)i) == to)
				{
					return (TileNeighbourSide)i;
				}
			}
			return TileNeighbourSide.BASE;
		}
	}
}
