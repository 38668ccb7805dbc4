/*
 * Keeps one shared game state of type T in step with the save files of several auth services. Init
 * subscribes to state changes and to each save-handling service's download success, then starts
 * their downloads. A state change raises a pending priority, and Update sends an upload at that
 * priority to every such service once per frame. The state is serialised to a FlatBuffer at most
 * once per change. A downloaded file is merged both ways with the local state: changes on the
 * local side mark the state changed, and changes for the remote side upload back to that one
 * service.
 */
using UnityEngine;
using AuthServices;
using System.Linq;

using FlatBuffers;

namespace SaveGame {
	public abstract class BaseSaveGameManager<T> : MonoBehaviour where T : BaseStateObj<T>, new() {

        public delegate void SaveManagerEvent(BaseSaveGameManager<T> service);
        public event SaveManagerEvent OnStateChangedAnyPriority;
        public event SaveManagerEvent OnStateChangedHighPriority;

		/// <summary>
		/// Static, so every manager for the same T shares one state.
		/// </summary>
		protected static T _state;

		protected BaseAuthService[] _services;
		private SaveChangedPriority _currentStateChangedPriority;
        private SaveChangedPriority _updateDoSync;
        /// <summary>
        /// Serialised form of _state; cleared on every change so LatestFlatBuffer rebuilds it.
        /// </summary>
        private byte[] _cachedFlatBuffer = null;

        public static T State() {

			if (_state == null) {
				_state = new T();
			}

			return _state;
		}

		/// <summary>
		/// Must run before a state change reaches Update, because Update reads _services.
		/// </summary>
		public void Init(BaseAuthService[] services) {

			_state = State();
			_state.EventStateChange += HandleStateChange;
			_services = services;
			for (int m = _services.Length, i = 0; i < m; i++) {

				var service = _services[i];
				if (service.SaveFileHandled()) {
					service.OnSaveFileSuccess += HandleSaveFileDownloadSuccess;
					service.SaveFileDownload(false);
				}
			}
		}

        protected abstract T ConvertFlatbufferIntoState(byte[] byteArray);
        protected abstract byte[] GetFlatBufferFromState();

        /// <summary>
        /// Keeps the highest priority seen since the last Update, so a High change is not lowered
        /// by a later Low one.
        /// </summary>
        protected void HandleStateChange(BaseStateObj obj, SaveChangedPriority priority) {
            _cachedFlatBuffer = null;
            _updateDoSync = SaveUtils.Max(_updateDoSync, priority);
        }

        private void Update() {
            if (_updateDoSync != SaveChangedPriority.None) {
                for (int m = _services.Length, i = 0; i < m; i++) {
                    var service = _services[i];
                    if (service.SaveFileHandled()) {
                        service.UploadSaveFile(LatestFlatBuffer(), false, _updateDoSync);
                    }
                }
                _updateDoSync = SaveChangedPriority.None;
            }
        }

        /// <summary>
        /// Converts the downloaded bytes into a temporary state, which may be null, and merges it
        /// with the shared state. Each side's change priority picks what happens next. The
        /// temporary state is destroyed afterwards.
        /// </summary>
        private void HandleSaveFileDownloadSuccess(BaseAuthService service) {

            byte[] bytes = service.GetCurrentSaveFile();
            
            var mergeState = ConvertFlatbufferIntoState(bytes);

            UnityEngine.Debug.Log("Download File Success " + service.ServiceID());
            if (mergeState == null) UnityEngine.Debug.Log("State null");
            else UnityEngine.Debug.Log(mergeState.ToString());

            var mergeResult = BaseStateObj<T>.MergeTwoWay(_state, mergeState);

            if (mergeResult.ChangesToA != SaveChangedPriority.None) {
                HandleStateChange(_state, mergeResult.ChangesToA);
            }
            if (mergeResult.ChangesToB != SaveChangedPriority.None) {
                service.UploadSaveFile(LatestFlatBuffer(), false, mergeResult.ChangesToB);
            }

            if (mergeState != null) {
                mergeState.Destroy();
            }
		}

		public void InformStateChange(SaveChangedPriority priority) {

        }

        private byte[] LatestFlatBuffer() {
            if (_cachedFlatBuffer == null) {
                _cachedFlatBuffer = GetFlatBufferFromState();
            }
            return _cachedFlatBuffer;
        }

    }
}
