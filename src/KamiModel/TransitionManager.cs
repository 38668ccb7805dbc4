/*
 * Drives tile colour changes over time. StartWaveOn begins a wave that spreads from a tile,
 * StartTransitionInWave puts that wave's per-tile transitions on ActiveQueue, and
 * StartTransitionInEditor puts editor transitions on EditQueue. UpdateModel advances the waves
 * first, then active transitions in small sub-steps, then editor transitions at a speed that grows
 * with queue length, removing each transition once it has ended. Init must run before any other
 * call, since it creates the three lists.
 */
using System.Collections.Generic;

namespace KamiModel
{
	public class TransitionManager {
		public delegate void TransitionEvent(Transition transition);
		public event TransitionEvent EventTransitionCreated;

        /*** ACTIVE TRANSITIONS ... with wave melting */
        public List<Transition> ActiveQueue { get; protected set; }
		/*** THEORETICAL TRANSITIONS ... for level editor */
		public List<Transition> EditQueue;
		protected List<TransitionWave> _waves;


		public TransitionManager() {}
		public void Init(PuzzleModel puzzle) {
			this.ActiveQueue = new List<Transition>();
			this.EditQueue = new List<Transition>();
			this._waves = new List<TransitionWave>();
		}
		
		/// <summary>
		/// Ends every queued transition and destroys every wave, but leaves the lists themselves as
		/// they are.
		/// </summary>
		public void OnDestroy() {
			int cnt = -1;
			int max = 0;
			if (this.ActiveQueue != null) {
				max = this.ActiveQueue.Count;
				while (++cnt < max) {
					this.ActiveQueue[cnt].OnDestroy();
					this.ActiveQueue[cnt].EndTransition();
				}
			}
			if (this.EditQueue != null) {
				cnt = -1;
				max = this.EditQueue.Count;
				while (++cnt < max) {
					this.EditQueue[cnt].OnDestroy();
					this.EditQueue[cnt].EndTransition();
				}
			}
			if (this._waves != null) {
				cnt = -1;
				max = this._waves.Count;
				while (++cnt < max) {
					this._waves[cnt].OnDestroy();
				}
			}
		}
		public virtual void UpdateModel(float dt) {
			int cnt = -1;
			int max = 0;
			if (this._waves != null) {
				max = this._waves.Count;
				while (++cnt < max) {
					TransitionWave wave = this._waves[cnt];
					wave.UpdateModel(dt);
					if (wave.Ended)
						wave.OnDestroy();
				}
			}
			if (this.ActiveQueue != null) {
				cnt = -1;
				max = this.ActiveQueue.Count;
				while (++cnt < max) {
					Transition t = this.ActiveQueue[cnt];
					// Each sub-step is half the wave's current per-tile duration, or 0.1 without a
					// wave. For example, dt 0.05 with a step of 0.02 gives updates of 0.02, 0.02
					// and 0.01, the last clipped by Min.
					float stepDT = (t.Wave == null) ? 0.1f : t.Wave.GetNextDuration() * 0.5f;
					float remDT = dt;
					while(remDT > 0) {
						t.UpdateModel(UnityEngine.Mathf.Min(remDT, stepDT));
						remDT -= stepDT;
					}
					// After RemoveAt, stepping cnt and max back makes the loop visit the element
					// that slid into this slot.
					if (t.Ended) {
						t.OnDestroy();
						this.ActiveQueue.RemoveAt(cnt);
						--cnt;
						--max;
					}
				}
			}
			if (this.EditQueue != null) {
				cnt = -1;
				max = this.EditQueue.Count;
				// The speed factor grows with queue length: one entry gives 3, three entries give
				// Lerp(3, 30, 0.4) = 13.8, and six or more give 30.
				float qProgress = UnityEngine.Mathf.Clamp01((max - 1) * 0.2f);
				float dtModifier = UnityEngine.Mathf.Lerp(3f, 30f, qProgress);
				while (++cnt < max) {
					Transition editT = this.EditQueue[cnt];
					// An editor transition starts only once its source tile reports
					// FreeFromTransitions; until then it is still updated but not started.
					if (!editT.Started && editT.FromTile.FreeFromTransitions()) {
						editT.Start();
						editT.FromTile.OutgoingTransitionStarted(editT);
					}
					editT.UpdateModel(dt * dtModifier);
					if (editT.Ended) {
						editT.OnDestroy();
						this.EditQueue.RemoveAt(cnt);
						--cnt;
						--max;
					}
				}
			}
		}
		
		public virtual void TransitionPassedDelay(Transition transition) {
			if (this.EventTransitionCreated != null)
				this.EventTransitionCreated(transition);
		}
		
		public void StartWaveOn(Tile tile, int color) {
			AbstractSingleton<SoundProxy>.Instance.PlayFoldStartSound(1f);
			TransitionWave wave = new TransitionWave();
			this._waves.Add(wave);
			// Init reads the tile's colour before SetColor changes it, so the wave records the old
			// colour as its source.
			wave.Init(tile.Color, color);
			tile.SetColor(color);
			tile.ContinueTransitionWave(wave, this, TileNeighbourSide.BASE, 0f);
		}
		public void StartTransitionInEditor(Tile fromTile, Tile toTile, int toColor, int fromColor) {
			Transition transition = new Transition();
			transition.Init(this, fromTile.Color, toColor, fromTile, toTile, 1f, 0f, 
				TileNeighbourSide.BASE, 0, null);
			transition.FromColor = fromColor;
			toTile.IncomingTransitionStarted(transition);
			this.EditQueue.Add(transition);
		}
		
		// Takes time... over!
		public void StartTransitionInWave(Tile fromTile, Tile toTile, TileNeighbourSide leavingSide, TransitionWave wave, int indexOut, float delay = 0, float timeOver = 0) {
            Transition t = new Transition();
            // Advancing the wave by the overshoot first makes GetNextDuration reflect it; the new
            // transition is then caught up by the same overshoot below.
            wave.UpdateModel(timeOver);
            t.Init(this, fromTile.Color, wave.ToColor, fromTile, toTile, 
				 wave.GetNextDuration(), delay, leavingSide, indexOut, wave);
            t.Start();
            fromTile.OutgoingTransitionStarted(t);
            toTile.IncomingTransitionStarted(t);
            this.ActiveQueue.Add(t);
            t.UpdateModel(timeOver);
        }
		
		public void FinalEditInfo(Tile tile, out int color, out int index) {
			// Scans from newest to oldest, so the last queued edit aimed at this tile wins; with
			// none, the tile's own colour and index -1 are returned.
			for (int i = this.EditQueue.Count - 1; i >= 0; --i) {
				if (this.EditQueue[i].ToTile == tile) {
					color = this.EditQueue[i].ToColor;
					index = i;
					return;
				}
			}
			color = tile.Color;
			index = -1;
		}
	}
}
