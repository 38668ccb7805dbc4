/*
 * Holds one three-sided cell: its colour, its links to up to three neighbours, its region, and the
 * transitions passing through it. SetNeighbour keeps links symmetric, using the same side index at
 * both ends, and records per side whether the neighbour shares the colour. SetColor refreshes
 * those flags and invalidates this tile's region along with connected same-coloured tiles, so
 * RegionManager can rebuild them through RegionNeighbourJoins and RegionFloodFill. A running
 * transition locks both of its tiles. IncomingTransitionEnded applies the arriving colour and
 * hands any wave to ContinueTransitionWave, which starts transitions into the neighbours that
 * accept it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace KamiModel
{
    [Serializable]
    public class Tile
    {
        public bool[] RegionScanned;

        [SerializeField]
        Tile[] _neighbours;

        [SerializeField]
        Region _region;

        /// <summary>
        /// Per side: true only when a neighbour is present and has the same colour. SetNeighbour
        /// recomputes it.
        /// </summary>
        public bool[] NighboursAreJoined;

        /// <summary>
        /// Transitions leaving this tile. Each is removed once it passes halfway, and while any
        /// remain the tile accepts no new transition.
        /// </summary>
        List<Transition> _outgoingTransitions;
        /// <summary>
        /// The single transition currently arriving; a newer start overwrites it, and only the
        /// transition registered here may apply its colour on completion.
        /// </summary>
        public Transition IncomingTransition { get; private set; }
        /// <summary>
        /// Set by SneakColor: the colour changed without events, flag updates or region
        /// invalidation, so the next SetColor must run even when the colour looks unchanged.
        /// </summary>
        public bool _colorSnuck;

        //Used for extended playback, to replace the original coloured object with black, during the time it takes fo the transitions to finis
        double _coolDownTime;
        /// <summary>
        /// Previous colour and the time it was replaced, both recorded by SetColor.
        /// </summary>
        int _coolDownColor = -10;
        /// <summary>
        /// The wave that most recently passed through; WillAcceptTransition rejects any wave
        /// started before it.
        /// </summary>
        TransitionWave _lastWave;

        /// <summary>
        /// The reset plan that reaches this tile; ResetManager sets and clears it, and it is null
        /// outside planning.
        /// </summary>
        public ExitTransition HasExitPlan;
        public float HasExitWrap = 999999f;
        /// <summary>
        /// OnDestroy clears this so a destroyed tile never counts as free for transitions.
        /// </summary>
        bool _active = true;

        public event TileEvent EventTileDestroyed;
        public event TileEventColor EventTileColorChanged;
        public event TileEventNeighbour EventNeighbourRemoved, EventNeighbourAdded;
        public event TileEventColorFade EventTileFlashColor;
        public event TileRegionEvent EventRefreshRegionColor;

        /// <summary>
        /// Used for "spreading" colours out if one colour is too powerful. Such as levels starting with one compact layout starting from a corner
        /// </summary>
        public float DistFromCenter = 1e+09f;

        public delegate void TileEvent(TileLocation location, Tile tile);
        public delegate void TileEventColor(TileLocation location, Tile tile, int color);
        public delegate void TileEventColorFade(Tile tile, float fade);
        public delegate void TileEventNeighbour(TileLocation location, Tile tile, TileNeighbourSide side, Tile other);
        public delegate void TileRegionEvent();

        public Region TheRegion { get { return _region; } }
        public int Color { get; private set; }
        public TileLocation TileLocation { get; private set; }

        /// <summary>
        /// Must run before any neighbour, region or transition call, since it allocates the
        /// per-side arrays. The index into each array is TileNeighbourSide cast to int.
        /// </summary>
        public void Init(TileLocation tileLocation, int color)
        {
            Color = color;

            _neighbours = new Tile[3];
            NighboursAreJoined = new bool[3];
            RegionScanned = new bool[3];
            TileLocation = tileLocation;
            _outgoingTransitions = new List<Transition>(3);
        }

        /// <summary>
        /// Removes connections with any other tile
        /// </summary>
        public void DeleteNeighbours()
        {
            if(_neighbours != null)
            {
                for(int i = 0, iMax = 3; i < iMax; i++)
                {
                    Tile tile = _neighbours[i];
                    if(tile != null)
                    {
                        // Asking the neighbour to drop its link on the same side also clears ours
                        // through SetNeighbour's mutual update, so both ends lose the link and
                        // raise EventNeighbourRemoved.
                        tile.SetNeighbour(null, (TileNeighbourSide)i);
                        _neighbours[i] = null;
                        NighboursAreJoined[i] = false;
                    }
                }
            }
        }

        public void OnDestroy()
        {
            // Links are cut before the tile is marked inactive and the destroyed event fires.
            DeleteNeighbours();
            _active = false;

            if(EventTileDestroyed != null)
            {
                EventTileDestroyed(this.TileLocation, this);
            }
        }

        #region Color Changing
        public void SetColor(int index)
        {
            // Runs on a real change, or on any call after SneakColor, so a snuck colour gets its
            // events and region updates.
            if(Color != index || _colorSnuck)
            {
                _coolDownColor = Color;
                _coolDownTime = Time.time;
                Color = index;
                _colorSnuck = false;

                //Fooling the neighbour that we just joined
                for(int i = 0, iMax = 3; i < iMax; i++)
                {
                    Tile tile = _neighbours[i];
                    if(tile != null)
                    {
                        // The link already exists, so neither call changes it; each call only
                        // recomputes the same-colour flag, one on the neighbour and one here.
                        tile.SetNeighbour(this, (TileNeighbourSide)i);
                        SetNeighbour(tile, (TileNeighbourSide)i);
                    }
                }

                // Runs after the colour change, so same-coloured neighbours under the new colour
                // lose their regions too, and the next rebuild can merge this tile with them.
                InvalidateRegion();

                if(EventTileColorChanged != null)
                {
                    EventTileColorChanged(this.TileLocation, this, Color);
                }
            }
        }

        public void FadeColor(float perc)
        {
            if(EventTileFlashColor != null)
            {
                EventTileFlashColor(this, perc);
            }
        }

        public void RefreshRegionColor()
        {
            if(EventRefreshRegionColor != null)
            {
                EventRefreshRegionColor();
            }
        }
        #endregion

        #region setNeighbour
        /// <summary>
        /// Keeps links symmetric on the same side index. Replacing a neighbour detaches the old one
        /// and attaches the new one from its end too, and the recursion stops because the nested
        /// call finds the link already in place. Trace: A.SetNeighbour(B, LEFT) sets A's LEFT to B,
        /// then B.SetNeighbour(A, LEFT) sets B's LEFT to A, and that call's A.SetNeighbour(B, LEFT)
        /// changes nothing. Setting the current neighbour again only refreshes the flag.
        /// </summary>
        public void SetNeighbour(Tile tile, TileNeighbourSide side)
        {
            if(tile == this)//Self-neighbouring doesn't work
            {
                return;
            }

            Tile oldNeighbour = _neighbours[(int)side];
            if(oldNeighbour != tile)
            {
                _neighbours[(int)side] = tile;

                if(oldNeighbour != null)
                {
                    //Disjoin them
                    oldNeighbour.SetNeighbour(null, side);
                    if(EventNeighbourRemoved != null)
                    {
                        EventNeighbourRemoved(this.TileLocation, this, side, oldNeighbour);
                    }
                }

                if(tile != null)
                {
                    tile.SetNeighbour(this, side);
                    if(EventNeighbourAdded != null)
                    {
                        EventNeighbourAdded(this.TileLocation, this, side, tile);
                    }
                }
                else
                {
                    // Cleared only on removal; when the new neighbour is present, the check below
                    // sets the flag.
                    NighboursAreJoined[(int)side] = false;
                }
            }

            if(tile != null)
            {
                NighboursAreJoined[(int)side] = tile.Color == Color;
            }
        }

        public Tile GetNeighbour(TileNeighbourSide side)
        {
            return _neighbours[(int)side];
        }

        public TileLocation GetNeighbourLocation(TileNeighbourSide side)
        {
            // Two cells share each (X, Y): side 0 and side 1. The default case, RIGHT, joins these
            // two. BASE and LEFT lead to the opposite side in the cell before (side 0) or after
            // (side 1). Example: (2, 3, 0) BASE → (2, 2, 1), and (2, 3, 1) LEFT → (3, 3, 0).
            switch(side)
            {
                case TileNeighbourSide.BASE:
                    return TileLocation.Side == 0 ? new TileLocation(TileLocation.X, TileLocation.Y - 1, 1) : new TileLocation(TileLocation.X, TileLocation.Y + 1, 0);
                case TileNeighbourSide.LEFT:
                    return TileLocation.Side == 0 ? new TileLocation(TileLocation.X - 1, TileLocation.Y, 1) : new TileLocation(TileLocation.X + 1, TileLocation.Y, 0);
                default:
                    return TileLocation.Side == 0 ? new TileLocation(TileLocation.X, TileLocation.Y, 1) : new TileLocation(TileLocation.X, TileLocation.Y, 0);
            }
        }
        #endregion

        #region Regions
        public void DeleteRegion()
        {
            _region = null;
        }

        /// <summary>
        /// Passing a region restricts the call to tiles still in that region. Recursion spreads to
        /// every connected same-coloured tile; it ends because each tile sets _region to null
        /// before recursing, so a revisit fails the null check.
        /// </summary>
        public void InvalidateRegion(Region region = null)
        {
            if(_region != null && (region == null || _region == region))
            {
                _region.Invalidate();
                _region = null;

                //Invalidating ones which may have been slowed down by our region
                for(int i = 0, iMax = 3; i < iMax; i++)
                {
                    Tile tile = _neighbours[i];
                    if(tile != null && tile.Color == Color)
                    {
                        tile.InvalidateRegion(null);
                    }
                }
            }
        }

        /// <summary>
        /// Joins the region of the first same-coloured neighbour that has one, checking sides in
        /// index order; a tile with no such neighbour stays regionless for Refresh's second pass.
        /// </summary>
        public void RegionNeighbourJoins()
        {
            if(_region == null)
            {
                for(int i = 0, iMax = 3; i < iMax; i++)
                {
                    Tile tile = _neighbours[i];
                    if(tile != null && tile.Color == Color && tile._region != null)
                    {
                        RegionFloodFill(tile._region);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Depth-first fill. The tile claims the region and adds itself, then checks each side
        /// except the one it was entered from. A neighbour in a different region is recorded as a
        /// neighbouring region. An unassigned neighbour of the same colour is filled recursively.
        /// Because links use the same side index at both ends, passing i tells the neighbour which
        /// of its own sides leads back here.
        /// </summary>
        public void RegionFloodFill(Region region, int enterSide = -1)
        {
            if(_region == null)
            {
                _region = region;
                //They all have the same colour, so we'll just add them into the list
                region.AddTile(this, true);

                for(int i = 0, iMax = 3; i < iMax; i++)
                {
                    if(i != enterSide)
                    {
                        Tile tile = _neighbours[i];
                        if(tile != null)
                        {
                            Region otherRegion = tile._region;
                            if(otherRegion != null)
                            {
                                if(otherRegion != region)
                                {
                                    region.AddNeighbour(otherRegion);
                                }
                            }
                            else if(tile.Color == Color)
                            {
                                tile.RegionFloodFill(_region, i);
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region Transitions

        /// <summary>
        /// Accepts only if the tile shows the wave's from colour, is free of transitions, and has
        /// not seen a wave that started later than this one.
        /// </summary>
        public bool WillAcceptTransition(int from, int to, TransitionWave wave = null)
        {
            if(Color != from)
            {
                return false;
            }

            if(!FreeFromTransitions())
            {
                return false;
            }

            if(wave != null && _lastWave != null && wave.StartedAt < _lastWave.StartedAt)
            {
                return false;
            }

            return true;
        }

        //We check if a tile is technically free, so we check both incoming and outgoing transitions, becuase we cannot set color if we're in the middle
        //of changing the current color, and vice versa
        public bool FreeFromTransitions()
        {
            if(!_active)
            {
                return false;
            }

            if(_outgoingTransitions.Count > 0)
            {
                return false;
            }
            if(IncomingTransition != null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Works in two passes, starting from the side after lastSide in the LEFT→BASE→RIGHT order.
        /// The first pass counts neighbours that would accept; three steps return it to the
        /// starting side. The second pass registers each accepted move and starts its transition.
        /// Each accepted neighbour except the last adds a random amount of up to half the wave's
        /// next duration to a running delay, and the last reuses the total. Example with three
        /// acceptors: delays r1, r1+r2, r1+r2.
        /// </summary>
        public void ContinueTransitionWave(TransitionWave wave, TransitionManager manager, TileNeighbourSide lastSide = TileNeighbourSide.BASE,
            float timeOver = 0f)
        {
            if(FreeFromTransitions())
            {
                // Recording the wave first means this tile will itself reject older waves from now
                // on.
                RegisterPreviousWave(wave);

                int fromColor = wave.FromColor;
                TileNeighbourSide side = GetNextSideACW(lastSide);

                int amountWiggle = 0;
                int i = -1, iMax = 3;
                while(++i < iMax)
                {
                    Tile tile = _neighbours[(int)side];
                    if(tile != null && tile.WillAcceptTransition(
                        wave.FromColor, wave.ToColor, wave) && wave.CanMoveTo(tile.TileLocation))
                    {
                        amountWiggle++;
                    }
                    side = GetNextSideACW(side);
                }

                int acceptedCount = 0;
                float wiggleDur = 0f;
                i = -1;
                while(++i < iMax)
                {
                    Tile tile = _neighbours[(int)side];
                    if(tile != null && tile.WillAcceptTransition(wave.FromColor, wave.ToColor, wave))
                    {
                        if(wave.CanMoveTo(tile.TileLocation))
                        {
                            acceptedCount++;
                            wave.RegisterMoveTo(tile.TileLocation);
                            if(acceptedCount != amountWiggle)
                            {
                                wiggleDur += wave.GetNextDuration() * UnityEngine.Random.value * 0.5f;
                            }
                            // The current outgoing count is passed so each later transition from
                            // this tile is staggered by a further half duration in
                            // Transition.Init.
                            manager.StartTransitionInWave(this, tile, side, wave, _outgoingTransitions.Count,
                                wiggleDur, timeOver);
                        }
                    }
                    side = GetNextSideACW(side);
                }
            }
        }

        public void RegisterPreviousWave(TransitionWave wave)
        {
            if(wave != null)
            {
                _lastWave = wave;
            }
        }

        public void OutgoingTransitionStarted(Transition transition)
        {
            _outgoingTransitions.Add(transition);
        }

        public void OutgoingTransitionEnded(Transition transition)
        {
            // A transition not in the list is ignored, so calling this twice does nothing more.
            int index = _outgoingTransitions.IndexOf(transition);
            if(index != -1)
            {
                _outgoingTransitions.RemoveAt(index);
            }
        }

        /// <summary>
        /// If we we have something coming in that kicked off the chain from the spawn we want to avoid.
        /// </summary>
        public bool CheckValidIncomingChain(TileLocation location, int max)
        {
            // Returns false if the location is this tile or one of up to max tiles found by
            // following incoming transitions back to their sources. It returns true once the chain
            // breaks or max runs out. Example: max 2 checks this tile and at most two
            // predecessors.
            if(TileLocation.Equals(location))
            {
                return false;
            }
            if(max <= 0)
            {
                return true;
            }
            if(IncomingTransition == null || IncomingTransition.FromTile == null)
            {
                return true;
            }
            return IncomingTransition.FromTile.CheckValidIncomingChain(location, --max);
        }

        public void IncomingTransitionStarted(Transition transition)
        {
            IncomingTransition = transition;
        }

        public void IncomingTransitionEnded(int color, Transition transition, TransitionManager manager, TileNeighbourSide leavingSide = TileNeighbourSide.BASE, TransitionWave wave = null,
            float timeOver = 0f)
        {
            // A stale transition, one no longer registered as incoming, skips the colour and wave
            // hand-off. IncomingTransition is cleared before SetColor and ContinueTransitionWave
            // so FreeFromTransitions can pass and the wave can carry on from this tile.
            if(transition == null || transition == IncomingTransition)
            {
                IncomingTransition = null;
                SetColor(color);

                if(wave != null)//In case it was portaled
                {
                    ContinueTransitionWave(wave, manager, leavingSide, timeOver);
                }

                IncomingTransition = null;

            }

            // A colour snuck in while the transition ran is published by running SetColor on the
            // current colour.
            if(_colorSnuck)
            {
                SetColor(Color);
            }

            if(Color != 0 && transition != null && transition.ToColor == 1000)
            {
                Color = color;

                if(EventTileColorChanged != null)
                {
                    EventTileColorChanged(this.TileLocation, this, color);
                }
            }
        }

        /// <summary>
        /// Cycles LEFT → BASE → RIGHT → LEFT; any other value goes to BASE. Three calls return to
        /// the starting side.
        /// </summary>
        public static TileNeighbourSide GetNextSideACW(TileNeighbourSide side)
        {
            switch(side)
            {
                case TileNeighbourSide.LEFT:
                    return TileNeighbourSide.BASE;
                case TileNeighbourSide.BASE:
                    return TileNeighbourSide.RIGHT;
                case TileNeighbourSide.RIGHT:
                    return TileNeighbourSide.LEFT;
                default:
                    return TileNeighbourSide.BASE;
            }
        }

        /// <summary>
        /// Gets the order of which to check the sides, in order to offer randomly the resetting colours, if there is more than one choice
        /// </summary>
        public static TileNeighbourSide[] GetShuffledSides()
        {
            // Random.Range with integer bounds excludes the upper bound, so the cases are 0 to 5,
            // chosen uniformly.
            switch(UnityEngine.Random.Range(0, 6))
            {
                case 0:
                    return new TileNeighbourSide[] { TileNeighbourSide.BASE, TileNeighbourSide.LEFT, TileNeighbourSide.RIGHT };
                case 1:
                    return new TileNeighbourSide[] { TileNeighbourSide.LEFT, TileNeighbourSide.BASE, TileNeighbourSide.RIGHT };
                case 2:
                    return new TileNeighbourSide[] { TileNeighbourSide.LEFT, TileNeighbourSide.RIGHT, TileNeighbourSide.BASE };
                case 3:
                    return new TileNeighbourSide[] { TileNeighbourSide.BASE, TileNeighbourSide.LEFT, TileNeighbourSide.RIGHT };
                case 4:
                    return new TileNeighbourSide[] { TileNeighbourSide.RIGHT, TileNeighbourSide.BASE, TileNeighbourSide.LEFT };
                default:
                    return new TileNeighbourSide[] { TileNeighbourSide.RIGHT, TileNeighbourSide.LEFT, TileNeighbourSide.BASE };
            }
        }

        /// <summary>
        /// Used for the (fish) absorb powerup
        /// </summary>
        public void SneakColor(int toColor)
        {
            _colorSnuck = true;
            Color = toColor;
        }
        #endregion
    }
}
