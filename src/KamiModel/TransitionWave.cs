/*
 * Tracks one colour wave: its source and target colours, a retain count that keeps it open, a
 * per-tile duration that shrinks as the wave runs, and a limit of 310 tiles checked through
 * CanMoveTo and RegisterMoveTo.
 */
namespace KamiModel
{
	public class TransitionWave {
		private int _fromColor;
		private int _toColor;
		private float _startedAt;
		private int _retainCount;
		
        private float _timeActive = 0;
        private float _nextDuration;
        private int _totalTilesAffected;
        private int _maxTilesAffected = 310;

		public int FromColor { get {return this._fromColor;} }
		public int ToColor { get {return this._toColor;} }
		public float StartedAt { get {return this._startedAt;} }
		/// <summary>
		/// A new wave has a count of zero, so it reads as ended until its first Retain.
		/// </summary>
		public bool Ended { get { return this._retainCount == 0; } }


		public TransitionWave() {
			this._startedAt = UnityEngine.Time.time;
		}
		
		public void OnDestroy() {}
		
		public void UpdateModel(float dt)
		{
            _timeActive += dt;
            float startDuration = 0.35f;
            float endDur = 0.4f;
            float endTime = 0.004f;
            float totalTime = 3f;

            float clampedTime = _timeActive;
            if (clampedTime > totalTime) clampedTime = totalTime;
            
            // The duration falls from 0.4 toward 0.004 along a square-root curve over 3 seconds,
            // capped at 0.35. At 0.75 s it is 0.4 - 0.396 * 0.5 = 0.202.
            _nextDuration = endDur + (endTime - endDur) * UnityEngine.Mathf.Sqrt(clampedTime/totalTime);
            if (_nextDuration > startDuration) _nextDuration = startDuration;
        }
		
		public void Retain() { ++this._retainCount; }
		public void Release() { --this._retainCount; }
		
		public void Init(int fromColor, int toColor) {
			this._fromColor = fromColor;
			this._toColor = toColor;
		}

		public float GetNextDuration() {
			return _nextDuration;
		}
		
        /// <summary>
        /// The location is not used; only the running tile count decides.
        /// </summary>
        public bool CanMoveTo(TileLocation location)
        {
            return this._totalTilesAffected < _maxTilesAffected;
        }
        
        public void RegisterMoveTo(TileLocation location)
        {
            ++this._totalTilesAffected;
        }
    }
}
