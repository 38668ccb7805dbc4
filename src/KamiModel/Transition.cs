/*
 * Models one timed colour move from a source tile to a destination tile. Init records the
 * endpoints and colours, lengthens the delay by half a duration for each earlier outgoing
 * transition from the same source, and retains the wave, which OnDestroy releases. Once Start has
 * been called, the manager calls UpdateModel each step. Time builds up, or runs back when
 * reversed; the manager hears when the delay passes, the source tile is freed at the halfway
 * point, and on forward completion the destination takes the colour and the ended event fires.
 */
using UnityEngine;

namespace KamiModel
{
    public class Transition
    {
        public TransitionWave Wave;
        public bool DestroyOnStart;

        public bool Started { get; private set; }
        public bool Ended { get; set; }
        public int FromColor { get; set; }
        public int ToColor { get; private set; }
        public Tile FromTile { get; private set; }
        public Tile ToTile { get; private set; }
        public Direction Direction { get; private set; }
        public float Percentage { get; private set; }
        TileNeighbourSide _leavingSide;
        /// <summary>
        /// -1 marks an ordinary transition. Any other value makes completion pass colour 0 and no
        /// wave to the destination.
        /// </summary>
        public int PositionInHex = -1;

        public event TransitionEventEnded EventTransitionEnded;
        public event TransitionEventPerc EventTransitionPercentage;
        public bool Reverse { get; private set; }

        public delegate void TransitionEventEnded(Transition transition);
        public delegate void TransitionEventPerc(Transition transition, float percentage);

        /// <summary>
        /// Time before progress starts, in the same units as the dt passed to UpdateModel.
        /// </summary>
        float _delay;
        float _duration;

        /// <summary>
        /// Time accumulated since Start, delay included; it decreases while reversed.
        /// </summary>
        float _timeTaken;
        /// <summary>
        /// Ensures TransitionPassedDelay is reported at most once.
        /// </summary>
        bool _passedDelay;

        TransitionManager _manager;

        /// <summary>
        /// indexOut staggers transitions from the same source tile: duration 1, delay 0 and
        /// indexOut 2 give a delay of 1. Both tiles must be non-null for the direction calculation.
        /// </summary>
        public void Init(TransitionManager manager, int fromColor, int toColor, Tile fromTile, Tile toTile, float duration, float delay,
            TileNeighbourSide leavingSide = TileNeighbourSide.BASE, int indexOut = 0, TransitionWave wave = null)
        {
            Reverse = false;
            Percentage = 0f;
            FromColor = fromColor;
            ToColor = toColor;
            FromTile = fromTile;
            ToTile = toTile;
            Wave = wave;
            _delay = delay + (duration) * 0.5f * indexOut;
            _duration = duration;
            _manager = manager;
            _leavingSide = leavingSide;

            Direction = CalculateDirection(fromTile.TileLocation, toTile.TileLocation);

            if(Wave != null)
            {
                Wave.Retain();
            }
        }

        /// <summary>
        /// Time then runs backward from its current value. The transition ends when progress falls
        /// to 0, without colouring the destination.
        /// </summary>
        public void StartReverse()
        {
            Reverse = true;
        }

        /// <summary>
        /// Replaces the whole delay, including Init's indexOut offset.
        /// </summary>
        public void ReplaceDelay(float delay)
        {
            _delay = delay;
        }

        public void OnDestroy()
        {
            if(Wave != null)
            {
                Wave.Release();
                Wave = null;
            }
            FromTile = null;
            ToTile = null;
            Ended = true;

            _manager = null;
        }

        /// <summary>
        /// Raises the ended event without changing any state.
        /// </summary>
        public void EndTransition()
        {
            if(EventTransitionEnded != null)
            {
                EventTransitionEnded(this);
            }
        }

        public void Start()
        {
            Started = true;
        }

        /// <summary>
        /// Returns a range from 0-1 for how complete the transition is
        /// </summary>
        public float UpdateModel(float dt)
        {
            // Does nothing before Start and reports full progress once ended.
            if(!Started)
            {
                return 0f;
            }

            if(Ended)
            {
                return 1f;
            }

            if(!Reverse)
            {
                _timeTaken += dt;
            }
            else
            {
                _timeTaken -= dt;
            }

            if(!_passedDelay && _timeTaken >= _delay)
            {
                _passedDelay = true;
                _manager.TransitionPassedDelay(this);
            }

            float corrected = _timeTaken - _delay;

            // Example: delay 0.5, duration 1, time taken 1 → corrected 0.5 → Percentage 0.5.
            Percentage = Mathf.Clamp01(corrected / this._duration);
            // A forward transition still inside its delay returns 0 without raising events.
            if(!Reverse && Percentage == 0f)
            {
                return 0f;
            }

            // At the halfway point the source tile drops this transition from its outgoing list,
            // so the tile can accept new transitions. Setting FromTile to null makes this happen
            // only once.
            if(!Reverse && Percentage >= 0.5f && FromTile != null)
            {
                FromTile.OutgoingTransitionEnded(this);
                FromTile = null;
            }
            if(EventTransitionPercentage != null)
            {
                EventTransitionPercentage(this, Percentage);
            }

            //Are we done?
            if(Percentage >= 1f || (Reverse && Percentage <= 0f))
            {

                // Reached when forward progress hits 1 or a reversed transition returns to 0; the
                // ended event fires in both cases.
                if(EventTransitionEnded != null)
                {
                    EventTransitionEnded(this);
                }

                if(!Reverse)
                {
                    AbstractSingleton<SoundProxy>.Instance.PlayFoldStartSound(Mathf.Clamp01((_duration * 2f) + 0.3f));

                    // The time run past the end is passed on so the next step of a wave can start
                    // that much further along. Example: duration 1, corrected 1.2 → 0.2.
                    float timeOver = corrected - _duration;

                    //Add color to the tile.
                    if(PositionInHex == -1)
                    {
                        ToTile.IncomingTransitionEnded(ToColor, this, _manager, _leavingSide, Wave, timeOver);
                    }
                    else
                    {
                        ToTile.IncomingTransitionEnded(0, this, _manager, _leavingSide);
                    }
                }
                // With ToTile cleared and Ended set, later calls return 1 at once and never colour
                // the destination again.
                ToTile = null;
                Ended = true;
                Percentage = 1f;
            }

            return Percentage;
        }

        ///Gets the relative locaiton of another tile
        Direction CalculateDirection(TileLocation from, TileLocation to)
        {
            // Y is compared before X. From side 1: a greater Y gives Up, a greater X gives
            // DownRight, and the same cell gives DownLeft. Side 0 mirrors this with Down, UpLeft
            // and UpRight. Any other case stays Up.
            Direction direction = global::Direction.Up;

            if(from.Side == 1)
            {
                if(from.Y < to.Y)
                {
                    direction = global::Direction.Up;
                }
                else if(from.X < to.X)
                {
                    direction = global::Direction.DownRight;
                }
                else if(from.X == to.X && from.Y == to.Y)
                {
                    direction = global::Direction.DownLeft;
                }
            }
            else
            {
                if(from.Y > to.Y)
                {
                    direction = global::Direction.Down;
                }
                else if(from.X > to.X)
                {
                    direction = global::Direction.UpLeft;
                }
                else if(from.X == to.X && from.Y == to.Y)
                {
                    direction = global::Direction.UpRight;
                }
            }

            return direction;
        }
    }
}
