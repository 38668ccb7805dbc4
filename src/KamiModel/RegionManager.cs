/*
 * Groups tiles into connected regions of one colour and tells listeners when regions appear,
 * disappear or change. AddTile and RemoveTile mark the set dirty. Refresh then rebuilds in two
 * passes: regionless tiles first join a same-coloured neighbour's existing region, and any tile
 * still regionless seeds a new region through MakeNewRegion and flood-fills outward from it. New
 * regions wait in _regionAddedInUpdate and are announced only after a pass finishes with nothing
 * dirty. InvalidateRegion removes a region from both lists and raises the removal event.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

namespace KamiModel
{
    [Serializable]
    public class RegionManager
    {
        /// <summary>
        /// Live regions. InvalidateRegion removes entries, and OnDestroy sets the list to null,
        /// after which InvalidateRegion does nothing.
        /// </summary>
        public List<Region> _regions;
        /// <summary>
        /// Every registered tile, in the order it was added; entry 0 supplies the reference colour
        /// for CheckAllOneColor.
        /// </summary>
        List<Tile> _tiles;

        /// <summary>
        /// Regions created during the current Refresh, held back so EventRegionAdded fires only
        /// once the rebuild has settled; a region invalidated before then is taken out again.
        /// </summary>
        List<Region> _regionAddedInUpdate;

        public event RegionEvent EventRegionAdded;
        public event RegionEvent EventRegionRemoved;
        public event RegionChangeEvent EventRegionChanged;

        /// <summary>
        /// Starts true so the first Refresh builds regions even if no tile has been added or
        /// removed since construction.
        /// </summary>
        private bool _dirty = true;
        public delegate void RegionChangeEvent();
        public delegate void RegionEvent(Region region);

        public void OnDestroy()
        {
            // Tiles are torn down first; each tile's OnDestroy cuts its neighbour links in both
            // directions.
            if(_tiles != null)
            {
                for(int i = 0, iMax = _tiles.Count; i < iMax; i++) 
                {
                    _tiles[i].OnDestroy();
                }
                _tiles = null;
            }

            if(_regions != null)
            {
                // Iterates over a copy, and the list is dropped first, so region teardown finds no
                // listed region to invalidate and each removal is announced once.
                List<Region> copy = new List<Region>(_regions);
                _regions = null;
                for(int i = 0, iMax = copy.Count; i < iMax; i++) 
                {
                    Region region = copy[i];
                    if(region != null)
                    {
                        if(EventRegionRemoved != null)
                        {
                            EventRegionRemoved(region);
                        }
                        region.OnDestroy();
                    }
                }
            }
        }

        public RegionManager()
        {
            _regions = new List<Region>();
            _tiles = new List<Tile>();

            _regionAddedInUpdate = new List<Region>();
        }

        public void AddTile(Tile tile)
        {
            _tiles.Add(tile);

            _dirty = true;
        }

        public void RemoveTile(Tile tile)
        {
            // Invalidating before the tile leaves the list drops the region that still contains
            // it, so the next Refresh rebuilds that area from the remaining tiles.
            InvalidateRegionFor(tile);
            _tiles.Remove(tile);

            _dirty = true;
        }

        public void Refresh()
        {
            if(!_dirty)
            {
                return;
            }
            // The flag is cleared before building so the check after the loops can detect anything
            // that set it again during this pass, including MakeNewRegion.
            _dirty = false;

            int i, iMax;

            if(_tiles != null)
            {
                // First pass: a regionless tile whose same-coloured neighbour already has a region
                // flood-fills into that region, so existing regions grow before new ones are made.
                for(i = 0, iMax = _tiles.Count; i < iMax; i++)
                {
                    if(_tiles[i].TheRegion == null)
                    {
                        _tiles[i].RegionNeighbourJoins();
                    }
                }

                // Second pass: each tile still without a region seeds a new one. The flood fill
                // claims every connected same-coloured regionless tile, so those tiles are skipped
                // later in this loop.
                for(i = 0, iMax = _tiles.Count; i < iMax; i++)
                {
                    if(_tiles[i].TheRegion == null)
                    {
                        Region region = MakeNewRegion(_tiles[i]);
                        _tiles[i].RegionFloodFill(region);
                        region.Recalc();

                        _regionAddedInUpdate.Add(region);
                    }
                }
            }

            // MakeNewRegion always sets _dirty, so creating any region forces a second pass. That
            // pass normally creates nothing, clears the flag and sends the events. The return
            // stops this outer call from sending them a second time. A pass that created no region
            // and invalidated nothing reaches the events directly.
            if(_dirty)
            {
                Refresh();
                return;
            }

            if(EventRegionAdded != null)
            {
                for(i = 0, iMax = _regionAddedInUpdate.Count; i < iMax; i++)
                {
                    EventRegionAdded(_regionAddedInUpdate[i]);
                }
            }
            // Cleared after announcing so each region is announced once.
            _regionAddedInUpdate.Clear();
            if(EventRegionChanged != null)
            {
                EventRegionChanged();
            }
        }

        /// <summary>
        /// Builds a region with the tile's colour, puts the tile in it as the first member and
        /// lists the region. Setting _dirty here is what makes Refresh run its confirming second
        /// pass.
        /// </summary>
        public Region MakeNewRegion(Tile tile)
        {
            Region region = new Region();
            region.Init(tile.Color, this);

            region.AddTile(tile, false);

            _regions.Add(region);
            _dirty = true;

            return region;
        }

        public void InvalidateRegionFor(Tile tile)
        {
            InvalidateRegion(tile.TheRegion);
        }

        /// <summary>
        /// Acts only on a region still in _regions, so invalidating a region twice or after
        /// OnDestroy does nothing. Listeners hear of the removal before region.Invalidate runs.
        /// </summary>
        public void InvalidateRegion(Region region)
        {
            if(_regions != null)
            {
                int index = _regions.IndexOf(region);
                if(index != -1)
                {
                    _dirty = true;
                    _regions.RemoveAt(index);
                    if(EventRegionRemoved != null)
                    {
                        EventRegionRemoved(region);
                    }

                    _regionAddedInUpdate.Remove(region);

                    region.Invalidate();
                }
            }
        }

        /// <summary>
        /// Returns true for zero or one tile. Otherwise it returns true only if every tile matches
        /// tile 0; for example, colours [2, 2, 3] return false at index 2.
        /// </summary>
        public bool CheckAllOneColor()
        {
            int i = 0, iMax = _tiles.Count;
            if(_tiles.Count < 2)
            {
                return true;//We can't resolve a puzzle with one tile, because there are no moves.
            }
            int shouldBe = _tiles[0].Color;
            // Pre-increment starts the comparison at index 1, because index 0 is the reference.
            while(++i < iMax)
            {
                if(_tiles[i].Color != shouldBe)
                {
                    return false;
                }
            }
            return true;
        }

        public int CountTilesOfColor(int index)
        {
            int count = 0;
            // Starting at -1 with a pre-increment visits indices 0 to Count-1, so an empty list
            // returns 0.
            int i = -1, iMax = _tiles.Count;
            while(++i < iMax)
            {
                if(_tiles[i].Color == index)
                {
                    count++;
                }
            }
            return count;
        }

        public void HighlightRegionForTile(Tile tile, float perc)
        {
            Region region = tile.TheRegion;
            HighlightRegion(region, perc);
        }

        /// <summary>
        /// Fades every tile in the region, then asks only the first tile to raise the region colour
        /// refresh, so the region must contain at least one tile.
        /// </summary>
        public void HighlightRegion(Region region, float perc)
        {
            for(int i = 0; i < region.Tiles.Count; i++)
            {
                region.Tiles[i].FadeColor(perc);
            }
            region.Tiles[0].RefreshRegionColor();
        }
    }
}
