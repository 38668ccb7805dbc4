/*
 * Groups tiles of one colour into a region, keeps two-way links to neighbouring regions, and
 * traces the region's outline into vertex lists. The RegionManager passed to Init creates these
 * objects. Invalidate reports back to that manager and detaches the region from its tiles and
 * neighbours. Recalc starts _WalkTile at each open tile edge, and each walk goes round the
 * boundary and returns one closed vertex list.
 */
using System;
using System.Collections.Generic;

namespace KamiModel
{
	/// <summary>
	/// Region.
	/// </summary>
	public class Region
	{
		public List<Tile>				Tiles { get; private set; }
		public int						Color;
		public List<Region>				Neighbours;
		/// <summary>
		/// Holds one vertex list per closed outline, cleared and rebuilt by each Recalc.
		/// </summary>
		public List<List<Coord2>>		BoundingCoords { get; private set; }
		bool							_valid = true;

		RegionManager					_controller;

		public Region() {
		}

		/// <summary>
		/// Must run before any other call, because Invalidate and Recalc dereference the lists and
		/// controller set here.
		/// </summary>
		public void Init(int _Color, RegionManager controller)
		{
			BoundingCoords = new List<List<Coord2>>();
			_controller = controller;
			Tiles = new List<Tile>();
			Neighbours = new List<Region>();
			Color = _Color;
		}

		public void OnDestroy()
		{
			// Invalidate runs first because it still needs Tiles, Neighbours and the controller,
			// which are nulled below.
			Invalidate();
			Tiles = null;
			Neighbours = null;
			_controller = null;
		}

		public void AddTile(Tile t, bool sure = false)
		{
			// Passing sure skips the linear duplicate search, so the caller must make sure t is
			// not already in the list.
			if (sure || Tiles.IndexOf(t) == -1)
			{
				Tiles.Add(t);
			}
		}

		public void AddNeighbour(Region r)
		{
			if (r == this || r == null)
				return;

			if (Neighbours.Contains(r) == false)
			{
				Neighbours.Add(r);
				// Mirrors the link on r. The mirrored call returns at once because it finds r
				// already in this list, which ends the recursion.
				r.AddNeighbour(this);
			}
		}


		public void RemoveNeighbour(Region r)
		{
			int idx = Neighbours.IndexOf(r);
			if (idx != -1)
			{
				Neighbours.RemoveAt(idx);
				r.RemoveNeighbour(this);
			}
		}

		public void Invalidate()
		{
			// After the first call this flag makes every later call return early, including the
			// one from OnDestroy.
			if (!_valid)
			{
				return;
			}

			_valid = false;
			_controller.InvalidateRegion(this);
			int i = -1;
			int size = Tiles.Count;

			while ((++i) < size)
				Tiles[i].DeleteRegion();

			while (Neighbours.Count > 0)
			{
				RemoveNeighbour(Neighbours[0]);
			}
		}

		public void Recalc()
		{
			int hash = 0;
			BoundingCoords.Clear();

			List<Coord2> boundingVerts = null;
			List<Tile> tiles = Tiles;
			int size = tiles.Count;
			int i = 0;

			// The scan flags are reset so that each boundary edge is walked once per Recalc.
			for (; i < size; ++i)
			{
				tiles[i].RegionScanned[0] = false;
				tiles[i].RegionScanned[1] = false;
				tiles[i].RegionScanned[2] = false;
			}

			for (i = 0; i < size; ++i)
			{
				Tile t = tiles[i];
				
				if (t.Color == 0)
					continue;
				
				bool[] areJoined = t.NighboursAreJoined;
				bool[] scanned = t.RegionScanned;

				// Each side that is neither joined nor scanned starts a new loop, so a region with
				// holes gets several vertex lists.
				if (!areJoined[0] && !scanned[0])
				{
					boundingVerts = new List<Coord2>();
					_WalkTile(t, TileNeighbourSide.LEFT, t, TileNeighbourSide.LEFT, boundingVerts, ref hash);
					BoundingCoords.Add(boundingVerts);
				}
				if (!areJoined[2] && !scanned[2])
				{
					boundingVerts = new List<Coord2>();
					_WalkTile(t, TileNeighbourSide.BASE, t, TileNeighbourSide.BASE, boundingVerts, ref hash);
					BoundingCoords.Add(boundingVerts);
				}
				if (!areJoined[1] && !scanned[1])
				{
					boundingVerts = new List<Coord2>();
					_WalkTile(t, TileNeighbourSide.RIGHT, t, TileNeighbourSide.RIGHT, boundingVerts, ref hash);
					BoundingCoords.Add(boundingVerts);
				}
			}
		}

		/// <summary>
		/// Walks the boundary recursively, one edge at a time. On an unjoined side it adds a vertex
		/// and turns on the same tile. On a joined side it steps into the neighbour. The walk stops
		/// when it returns to the starting tile and side.
		/// </summary>
		void _WalkTile(Tile tile, TileNeighbourSide inSide, Tile firstTile, TileNeighbourSide firstSide, List<Coord2> list, ref int hash)
		{
			int itemsInList = list.Count;
			
			//determine outside side, ie: clockwise for up-facing, and counter-clockwise for down-facing
			TileNeighbourSide side2 = Tile.GetNextSideACW(inSide);
			tile.RegionScanned[(int)side2] = true;
			
			if (!tile.NighboursAreJoined[(int)side2])
			{
				TileLocation location = tile.TileLocation;
				Coord2 bc;
				if(location.Side == 0)
				{
					if(side2 == TileNeighbourSide.LEFT)
					{
						bc = new Coord2(location.X + 1, location.Y);
					}
					else if(side2 == TileNeighbourSide.RIGHT)
					{
						bc = new Coord2(location.X, location.Y + 1);
					}
					else
					{
						bc = new Coord2(location.X, location.Y);
					}
				}
				else
				{
					if(side2 == TileNeighbourSide.LEFT)
					{
						bc = new Coord2(location.X, location.Y + 1);
					}
					else if(side2 == TileNeighbourSide.RIGHT)
					{
						bc = new Coord2(location.X + 1, location.Y);
					}
					else
					{
						bc = new Coord2(location.X + 1, location.Y + 1);
					}
				}

				hash += ((bc.x + 20) * 10 + (bc.y + 20) * 1000);
				bool used = false;

				// When the last two points and the new one all score at least 8 on x + y/2, or all
				// score at most -6, the new point replaces the last vertex instead of being
				// appended.
				if (itemsInList >= 2)
				{
					var c = list[itemsInList - 1];
					var b = list[itemsInList - 2];
					var areaC = c.x + c.y * 0.5f;
					var areaB = b.x + b.y * 0.5f;
					var areaBC = bc.x + bc.y * 0.5f;

					var hCeil = areaC >= 8;
					var hCeilB = areaB >= 8;
					var hCeilBC = areaBC >= 8;

					var hFloor = areaC <= -6;
					var hFloorB = areaB <= -6;
					var hFloorBC = areaBC <= -6;

					if (hCeil && hCeilB && hCeilBC)
					{
						used = true;
						list[itemsInList - 1] = bc;
					}
					else if (hFloor && hFloorB && hFloorBC)
					{
						used = true;
						list[itemsInList - 1] = bc;
					}
					else if (!hCeil && !hCeilB && !hCeilBC && !hFloor && !hFloorB && !hFloorBC)
					{
						// Otherwise a point that keeps the same direction replaces the last one.
						// For example, b=(0,0), c=(1,0) and bc=(2,0) leave the list as
						// (0,0),(2,0).
						if ( Math.Sign(c.x - b.x) == Math.Sign(bc.x - c.x) && Math.Sign(c.y - b.y) == Math.Sign(bc.y - c.y) )
						{
							used = true;
							list[itemsInList - 1] = bc;
						}
					}
				}

				if (used == false)
				{
					itemsInList++;
					list.Add(bc);
				}

				if (tile != firstTile || side2 != firstSide)
				{
					_WalkTile(tile, side2, firstTile, firstSide, list, ref hash);
				}
			} else {
				Tile nTile = tile.GetNeighbour(side2);
				if (nTile != firstTile || side2 != firstSide)
				{
					_WalkTile(nTile, side2, firstTile, firstSide, list, ref hash);
				}
			}
		}
	}
}
