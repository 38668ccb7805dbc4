/*
 * Animates the board back to a target layout given as a colour per location. Init reverses any
 * transitions still running and takes them over as the active queue. StartAnimation visits the
 * tiles in random order and, for each tile whose colour differs from its target, plans chains of
 * timed transitions that carry the target colour from tile to neighbour. When no chain can be
 * planned it falls back to a single forced transition or an immediate recolour. The planned times
 * become transition delays, and UpdateModel stretches real time through an optional curve so the
 * whole plan ends within WantedDuration. Tiles share planning state through HasExitPlan, which
 * lets a faster plan replace a slower one.
 */
using UnityEngine;
using System.Collections.Generic;

namespace KamiModel
{
    public class ResetManager : TransitionManager
    {
        PuzzleModel _puzzle;

        List<List<ExitTransition>> ExitTransitionLists;

        List<TileInfo> _targetList;

        /// <summary>
        /// Plan time beyond which PlanResetOfTile stops extending chains. In StartAnimation, a tile
        /// whose existing plan starts after this time is still planned on its own.
        /// </summary>
        float _minExitPlanLength = 50f;
        /// <summary>
        /// Real-time budget in seconds; Init replaces it with timeAllowed.
        /// </summary>
        float _maxDuration = 2f;
        public float WantedDuration { get; private set; }

        /// <summary>
        /// Never assigned here, so it stays 0 and every top-level chain planned by StartAnimation
        /// starts at plan time zero.
        /// </summary>
        float existingTime;

        /// <summary>
        /// Real time accumulated across UpdateModel calls.
        /// </summary>
        float _wantedComplete;
        /// <summary>
        /// Latest planned start time plus one, in plan-time units.
        /// </summary>
        float _actualDuration;
        /// <summary>
        /// Plan time already passed to the base UpdateModel.
        /// </summary>
        float _actualComplete;

        /// <summary>
        /// Number of forced transitions so far; each one is staggered by a further 0.1 of plan
        /// time.
        /// </summary>
        int _forceItems;

        /// <summary>
        /// Number of updates made after the curve output reached 1; IsDone and the early return
        /// both test it.
        /// </summary>
        int _done;

        /// <summary>
        /// Optional progress curve taken from a LevelDirector found in the scene; without one, the
        /// time mapping is linear.
        /// </summary>
        AnimationCurve _timeCurve;

        public ResetManager()
        {
            LevelDirector director = Object.FindObjectOfType<LevelDirector>();
            if(director != null)
            {
                _timeCurve = director.ExitTimeCurve;
            }
        }

        /// <summary>
        /// Must run before StartAnimation, which appends to the queue set here. The transitions
        /// already running are switched to reverse, so they run back toward their start.
        /// </summary>
        public void Init(PuzzleModel puzzle, List<Transition> existingTransitions, List<TileInfo> targetList, float timeAllowed)
        {
            _maxDuration = timeAllowed;
            _puzzle = puzzle;
            ActiveQueue = existingTransitions;
            _targetList = targetList;

            for(int i = 0, iMax = existingTransitions.Count; i < iMax; i++)
            {
                Transition transition = existingTransitions[i];
                transition.StartReverse();
            }
        }

        public override void UpdateModel(float dt)
        {
            if(_done > 3)
            {
                return;
            }

            //Making it go perfectly to the end, by expanding dt
            _wantedComplete += dt;
            // Progress fraction = real time so far / WantedDuration, reshaped by the curve.
            // Multiplying by _actualDuration gives the plan time that should have passed by now,
            // and the base is advanced by the difference. Example: _actualDuration 6,
            // WantedDuration 2, linear curve, 0.5 seconds elapsed → progress 0.25 → target 1.5 →
            // the base advances 1.5 minus what it already received.
            float commonDuration = _wantedComplete / WantedDuration;
            float timeMod = _timeCurve != null ? _timeCurve.Evaluate(commonDuration) : commonDuration;

            float targetDT = _actualDuration * timeMod;
            float actualDT = targetDT - _actualComplete;
            _actualComplete = targetDT;

            // Each step is at least 1/120, so the base keeps advancing even where the curve is
            // flat or falls.
            actualDT = Mathf.Max(actualDT, 1f/120f);//No denormals PLZ

            base.UpdateModel(actualDT);

            // Once the curve output reaches 1, the remaining updates are counted. After the fourth
            // such update the early return above stops all further work.
            if(timeMod >= 1f)
            {
                _done++;
            }
        }

        //We try to plan and see how the resetting won't exceed in time, otherwise we just teleport stuff

        public void StartAnimation()
        {
            Dictionary<TileLocation, Tile> locationTiles = _puzzle.LocationTiles;

            // Clears every tile's plan so no plan from a previous reset affects this one.
            List<Tile> tiles = new List<Tile>();
            foreach(KeyValuePair<TileLocation, Tile> pair in locationTiles)
            {
                tiles.Add(pair.Value);
                pair.Value.HasExitPlan = null;
            }
            // The shuffle varies which tiles seed chains, and so varies the spreading pattern on
            // each reset.
            ListHelper.Shuffle<Tile>(tiles);

            List<ExitTransition> exitList = new List<ExitTransition>();

            foreach(Tile tile in tiles)
            {
                int targetColor = GetTargetColor(tile.TileLocation);

                // Tiles with a negative colour, or already showing their target colour, need no
                // reset.
                if(tile.Color < 0 || tile.Color == targetColor)
                {
                    continue;
                }

                // A tile that a chain already reaches at or before _minExitPlanLength is left to
                // that chain.
                if(tile.HasExitPlan != null && tile.HasExitPlan.Time <= _minExitPlanLength)
                {
                    continue;
                }

                if(tile.Color >= 0)
                {
                    // Tries to spread the target colour from this tile. A result of 0 means no
                    // neighbour qualified, so a neighbour is forced to recolour this tile instead.
                    int plannedItems = PlanResetOfTile(tile, targetColor, existingTime, exitList);
                    if(plannedItems == 0)
                    {
                        ForceRestOfTile(tile, targetColor, exitList);
                        _forceItems++;
                    }
                }
            }

            _actualDuration = 0f;
            // Each plan's time becomes its transition's delay. Each transition is started and
            // queued, and _actualDuration tracks the latest start time.
            foreach(ExitTransition exitTransition in exitList)
            {
                Transition transition = exitTransition.TheTransition;
                transition.ReplaceDelay(exitTransition.Time);
                transition.Start();
                ActiveQueue.Add(transition);

                _actualDuration = Mathf.Max(_actualDuration, exitTransition.Time);
            }

            _actualDuration += 1;//Wiggle room;

            // The budget is scaled by plan length, capped at 10 units. Example: _maxDuration 2 and
            // latest start 3 → _actualDuration 4 → 0.4 → 0.8, then raised to the one-second floor.
            // A plan of 9 or more units uses the whole budget.
            float clampedDuration = Mathf.Clamp01(_actualDuration / 10f);
            WantedDuration = _maxDuration * clampedDuration;
            WantedDuration = Mathf.Max(WantedDuration, 1f);
        }

        void ForceRestOfTile(Tile tile, int toColor, List<ExitTransition> exitList)
        {
            // Scores up to three neighbours in random order and picks the one with the latest
            // effective plan time: its plan time minus 0.5 for each force it already feeds, or 0
            // when it has no plan. Only a score above -1 qualifies, and a later neighbour must
            // score strictly higher to replace an earlier one. If no neighbour qualifies, the tile
            // is recoloured at once.
            TileNeighbourSide[] sides = Tile.GetShuffledSides();
            int i = -1, iMax = 3;
            float maximumTime = -1f;
            Tile lastTile = null;
            TileNeighbourSide lastTileSide = TileNeighbourSide.BASE;
            while(++i < iMax)
            {
                TileNeighbourSide side = sides[i];
                Tile neighbour = tile.GetNeighbour(side);
                if(neighbour != null)
                {
                    float greatestTime = neighbour.HasExitPlan != null ? neighbour.HasExitPlan.Time - neighbour.HasExitPlan.ResetForceOut * (0.5f * 1f) : 0f;
                    if(greatestTime > maximumTime)
                    {
                        maximumTime = greatestTime;
                        lastTile = neighbour;
                        lastTileSide = side;
                    }
                }
            }

            if(lastTile != null)
            {
                if(lastTile.HasExitPlan != null)
                {
                    // Counting this force lowers the neighbour's score for later forces, which
                    // spreads forced transitions across neighbours.
                    lastTile.HasExitPlan.ResetForceOut++;
                }

                // The transition starts half a unit before the chosen neighbour's plan, but not
                // before 0. Example: a neighbour plan at 3 with no forces gives 2.5, plus 0.1 for
                // each earlier force.
                float finalTime = Mathf.Max(0f, maximumTime - 1f * 0.5f);

                Transition transition = new Transition();
                transition.Init(this, lastTile.Color, toColor, lastTile, tile, 1f, 0f, lastTileSide);
                ExitTransition exitTransition = new ExitTransition();
                exitTransition.FromTile = tile;
                exitTransition.TheTransition = transition;
                exitTransition.Time = finalTime + 0.1f * _forceItems;

                tile.IncomingTransitionStarted(transition);

                exitList.Add(exitTransition);

                tile.HasExitPlan = exitTransition;
            }
            else
            {
                tile.SetColor(toColor);
            }
        }

        /// <summary>
        /// Recursive. In random side order, each neighbour that currently has this tile's colour
        /// and shares its target is scheduled at currentTime + 0.5 × neighbours already scheduled
        /// here. A neighbour that already has a plan is rescheduled only if the new time is more
        /// than 1.5 earlier than its existing one. Each scheduled neighbour continues the chain one
        /// unit later. Example: currentTime 0 with two qualifying neighbours → times 0 and 0.5, and
        /// their own chains start at 1 and 1.5. Returns the number scheduled at this level only.
        /// </summary>
        int PlanResetOfTile(Tile tile, int myTargetColor, float currentTime, List<ExitTransition> exitList)
        {
            // Ends the recursion once a chain runs past the planning horizon.
            if(currentTime > _minExitPlanLength)//No more to plan
            {
                return 0;
            }

            int i = -1, iMax = 3;

            TileNeighbourSide[] sides = Tile.GetShuffledSides();

            int planned = 0;

            while(++i < iMax)
            {
                TileNeighbourSide side = sides[i];
                float thisTime = planned * 0.5f + currentTime;

                Tile neighbour = tile.GetNeighbour(side);
                if(neighbour != null && neighbour.Color == tile.Color)//The wrong color?
                {
                    int neigTargetColor = GetTargetColor(neighbour.TileLocation);
                    if(myTargetColor == neigTargetColor)//Isn't even helpful?
                    {
                        if(neighbour.HasExitPlan == null ||   neighbour.HasExitPlan.Time > thisTime + 1.5f)//will move sooner?t
                        {
                            planned++;
                            _PerformPlanOnNeighbour(tile, neighbour, exitList, myTargetColor, side, thisTime);
                        }
                    }
                }
            }

            return planned;
        }

        void _PerformPlanOnNeighbour(Tile tile, Tile neighbour, List<ExitTransition> exitList, int myTargetColor, TileNeighbourSide side, float thisTime)
        {
            // The earlier plan leaves the list and its transition is marked ended, so each tile
            // keeps a single scheduled incoming transition.
            if(neighbour.HasExitPlan != null)
            {
                //Okay time to replace
                exitList.Remove(neighbour.HasExitPlan);
                neighbour.HasExitPlan.TheTransition.Ended = true;
                neighbour.HasExitPlan = null;
            }

            Transition transition = new Transition();
            // If the source tile itself has a plan, it will already show the target colour when
            // this transition starts, so the transition starts from the target colour rather than
            // the tile's current one.
            transition.Init(this, tile.HasExitPlan == null ? tile.Color : myTargetColor, myTargetColor, tile, neighbour, 1f, 0f, side);
            ExitTransition exitTransition = new ExitTransition();
            exitTransition.FromTile = tile;
            exitTransition.TheTransition = transition;
            exitTransition.Time = thisTime;

            neighbour.IncomingTransitionStarted(transition);

            exitList.Add(exitTransition);

            neighbour.HasExitPlan = exitTransition;

            // The neighbour becomes the next source in the chain, one unit after this transition
            // starts.
            PlanResetOfTile(neighbour, myTargetColor, exitTransition.Time + 1f, exitList);
        }

        /// <summary>
        /// Linear search by location; a location missing from the list gets colour 0.
        /// </summary>
        int GetTargetColor(TileLocation location)
        {
            int i = -1, iMax = _targetList.Count;
            while(++i < iMax)
            {
                TileInfo info = _targetList[i];
                if(info.Location.Equals(location))
                {
                    return _targetList[i].Color;
                }
            }

            return 0;
        }

        public override void TransitionPassedDelay(Transition transition)
        {
            base.TransitionPassedDelay(transition);
        }

        /// <summary>
        /// Mirrors the early-return check in UpdateModel.
        /// </summary>
        public bool IsDone()
        {
            return _done > 3;
        }
    }
}
