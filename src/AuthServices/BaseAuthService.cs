/*
 * Wraps a platform sign-in service in one MonoBehaviour that tracks three asynchronous jobs:
 * signing in, syncing achievements and syncing a save file. Public calls set busy flags and call
 * the Srv_ hooks. A subclass reports completion through AuthenticatingFinished,
 * AchievementsFinishedDownloading, AchievementFinishedReportingSingle, SaveFileFinishedDownloading
 * or SaveFileFinishedUploading. A successful sign-in starts achievement and save downloads for the
 * parts the service handles. Achievement reports go out one at a time, each started by Update or
 * by the previous report's completion, and save uploads wait for Update so they can be spaced out
 * in time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace AuthServices {
	public abstract class BaseAuthService : MonoBehaviour {
        /// <summary>
        /// Prefix of the PlayerPrefs key that records a successful sign-in; Srv_UniqueSaveID is
        /// appended so each service keeps its own flag.
        /// </summary>
        public static string SAVE_LAST_LOGIN_SUCCESS = "OnlnLstLgn";

        // Authentication
        private bool _authenticatingNow = false;
        public delegate void ServiceEvent(BaseAuthService service);
        public event ServiceEvent OnAuthenticateFail;
        public event ServiceEvent OnAuthenticateSuccess;
        public event ServiceEvent OnAuthenticateBegin;

        // Achievements
        private bool _achievementCurrentlyDownloading = false;
        private bool _achievementCurrentlyReporting = false;
        /// <summary>
        /// Last achievement list the platform returned, extended locally as reports succeed; null
        /// until the first download finishes.
        /// </summary>
        protected IAchievement[] _achievementsCurrent = null;
        /// <summary>
        /// Set when the achievement UI is asked for while signed out or while reporting; the UI is
        /// shown when sign-in or the report chain completes, and the flag is cleared by a failed
        /// sign-in.
        /// </summary>
        private bool _achievementUIAfterSync = false;
        /// <summary>
        /// Tells Update to start the report chain on the next frame.
        /// </summary>
        private bool _achievementOnUpdateSync = false;
        private ManagerAchievement[] _achievementsFromManager = null;
        /// <summary>
        /// Position in _achievementsFromManager where the next report pass resumes; every sync
        /// request resets it to zero.
        /// </summary>
        private int _achievementsCurrentReportIndex = 0;
        /// <summary>
        /// Local-to-platform ID pairs, read once in Awake; null means IDs are used unchanged.
        /// </summary>
        private AchievementM.AchievementIDPairing[] _achievementOverrideIds;

        // Save file
        private bool _saveFileCurrentlyDownloading = false;
        private bool _saveFileCurrentlyUploading = false;
        /// <summary>
        /// Last downloaded save bytes; UploadSaveFile compares new data with these to skip
        /// unchanged uploads.
        /// </summary>
        private byte[] _saveFileCurrent = null;
        /// <summary>
        /// Bytes queued for SaveFileDoUpload to send.
        /// </summary>
        private byte[] _saveFileUploading = null;
        private bool _saveFileOnUpdateDownload = false;
        private bool _saveFileOnUpdateUpload = false;
        /// <summary>
        /// Tick zero (year 1) stands for never, so elapsed-time checks treat it as long ago.
        /// </summary>
        private DateTime _saveFileTimeDownloaded = new DateTime(0L);
        private DateTime _saveFileTimeUploaded = new DateTime(0L);


        // Service-overridable
        protected abstract bool Srv_AuthAutoLoginIfLastSuccess();
        protected abstract string Srv_UniqueSaveID();
        protected abstract bool Srv_IsAuthenticated();
        protected abstract void Srv_DoAsyncAuthentication();
        protected abstract bool Srv_AchievementsHandled();
        protected abstract bool Srv_SaveFileHandled();

        public string ServiceID() {
            return Srv_UniqueSaveID();
        }

        /// <summary>
        /// Starts sign-in at once when the service allows auto-login and an earlier success is
        /// stored, then loads the achievement ID overrides. The overrides are read only here, so a
        /// subclass must be able to supply them by Awake.
        /// </summary>
        public virtual void Awake() {

            if (Srv_AuthAutoLoginIfLastSuccess()) {
                string autoKey = SAVE_LAST_LOGIN_SUCCESS + Srv_UniqueSaveID();
                if (PlayerPrefs.HasKey(autoKey) && PlayerPrefs.GetInt(autoKey) > 0) {
                    AuthenticateNow();
                }
            }

            if (Srv_AchievementsHandled()) {
                _achievementOverrideIds = Srv_AchievementIDOverrides();
            }
        }

		/// <summary>
		/// Each frame runs deferred achievement reports first, then deferred save uploads and
		/// downloads.
		/// </summary>
		private void Update() {
            AchievementsUpdate();
            SaveFileUpdate();
		}

        /// <summary>
        /// Authentication
        /// </summary>
		public bool IsAuthenticated() {
            return Srv_IsAuthenticated();
        }
        public bool IsAuthenticating() {
            return _authenticatingNow;
        }

        /// <summary>
        /// Returns early when already signed in or when a sign-in is pending, so repeated calls
        /// start at most one request. The begin event fires before the busy flag is set and the
        /// hook is called.
        /// </summary>
        public void AuthenticateNow() {

            if (IsAuthenticated()) {
                return;
            }

            if (_authenticatingNow) {
                return;
            }

            UnityEngine.Debug.Log("AuthenticateNow");

			SendAuthenticateBegin();
			_authenticatingNow = true;

            Srv_DoAsyncAuthentication();
        }
        /// <summary>
        /// Subclasses call this when Srv_DoAsyncAuthentication ends. On success it stores the flag
        /// that lets Awake auto-login on the next launch, fires the success event and starts
        /// achievement and save downloads. It also shows a pending achievement UI if no achievement
        /// work is running. On failure it only clears the pending UI request and fires the fail
        /// event; a flag stored by an earlier success stays.
        /// </summary>
        protected void AuthenticatingFinished(bool success) {

            UnityEngine.Debug.Log("AuthenticatingFinished " + this + " " + success);

            _authenticatingNow = false;
            if (success) {
                // success is true inside this branch, so the value written is 1.
                PlayerPrefs.SetInt(SAVE_LAST_LOGIN_SUCCESS + Srv_UniqueSaveID(), success ? 1 : 0);
            }

            if (success) {
                SendAuthenticateSuccess();
                if (Srv_AchievementsHandled()) {
                    AchievementsDownload(false);
                }
                if (Srv_SaveFileHandled()) {
                    SaveFileDownload(false);
                }
                if (_achievementUIAfterSync && !_achievementCurrentlyReporting && !_achievementCurrentlyDownloading) {
                    _achievementUIAfterSync = false;
                    ShowAchievementUI();
                }

            } else {
                _achievementUIAfterSync = false;
                SendAuthenticateFail();
				
			}
        }

        private void SendAuthenticateFail() {
            if (OnAuthenticateFail != null) {
                OnAuthenticateFail(this);
            }
        }

        private void SendAuthenticateSuccess() {
            if (OnAuthenticateSuccess != null) {
                OnAuthenticateSuccess(this);
            }
        }

        private void SendAuthenticateBegin() {
            if (OnAuthenticateBegin != null) {
                OnAuthenticateBegin(this);
            }
        }

        /// <summary>
        /// Achievements
        /// </summary>
        public event ServiceEvent OnAchievementListFail;
        public event ServiceEvent OnAchievementListSuccess;
        public event ServiceEvent OnAchievementListBegin;

        public bool AchievementsHandled() {
            return Srv_AchievementsHandled();
        }

		/// <summary>
		/// Ignored while a download is pending. When signed out, forceLogin starts sign-in, but
		/// this call does not retry the download; AuthenticatingFinished starts one if sign-in
		/// succeeds.
		/// </summary>
		public void AchievementsDownload(bool forceLogin) {
            if (_achievementCurrentlyDownloading) {
                return;
            }

            if (IsAuthenticated()) {
                _achievementCurrentlyDownloading = true;
                SendAchievementListBegin();
                Srv_AchievementsDownload();
            } else if (forceLogin) {
                AuthenticateNow();
            }

        }
        private void AchievementsUpdate() {
            if (!Srv_AchievementsHandled()) {
                return;
            }
            if (_achievementOnUpdateSync) {
                _achievementOnUpdateSync = false;
                AchievementDoNextSync();
            }
        }
        protected virtual void Srv_AchievementsDownload() { }
        /// <summary>
        /// A null list counts as failure and keeps the previous _achievementsCurrent; any other
        /// list replaces it whole.
        /// </summary>
        protected void AchievementsFinishedDownloading(IAchievement[] achievements) {

            _achievementCurrentlyDownloading = false;

            if (achievements == null) {
                SendAchievementListFail();
                return;
            }

            _achievementsCurrent = achievements;

            SendAchievementListSuccess();
        }

        public IAchievement[] AchievementsCurrent() {
            return _achievementsCurrent;
        }
        /// <summary>
        /// Stores the manager's list and resets the index to zero before any early return. A report
        /// chain already running therefore continues from the start of the new list when its
        /// current report completes. When the request goes ahead, it marks reporting busy and
        /// leaves the start of the chain to Update.
        /// </summary>
        public void AchievementsSyncWithManager(ManagerAchievement[] currentManagerAchievements, bool forceLogin) {

            _achievementsFromManager = currentManagerAchievements;
            _achievementsCurrentReportIndex = 0;

            if (!IsAuthenticated()) {
                if (forceLogin) {
                    AuthenticateNow();
                }
                return;
            }

            if (_achievementCurrentlyDownloading) {
                return;
            }
            if (_achievementCurrentlyReporting) {
                return;
            }

            _achievementCurrentlyReporting = true;
            _achievementOnUpdateSync = true;
        }
        /// <summary>
        /// Walks the manager list from the saved index and reports the first entry that is missing
        /// from the platform list, newly completed, or further along in percent. It then returns
        /// and waits for AchievementFinishedReportingSingle to call back here. The index advances
        /// before the checks, so a reported entry is not visited again. Example: with three entries
        /// of which only the second is ahead, the first pass sets the index to 2 and reports entry
        /// 1; the next pass checks entry 2 and, finding nothing to report, ends the chain and shows
        /// any pending UI.
        /// </summary>
        private void AchievementDoNextSync() {
            _achievementCurrentlyReporting = true;
            if (_achievementsFromManager == null) {
                _achievementCurrentlyReporting = false;
                return;
            }
            for (int m = _achievementsFromManager.Length, i = _achievementsCurrentReportIndex; i < m; i++) {
                _achievementsCurrentReportIndex++;
                var managerAchievement = _achievementsFromManager[i];

                string platformID = AchievementPlatformIDFromLocal(managerAchievement.id);
                var matchPlatformAchievement = GetAchievementWithID(platformID);

                if (matchPlatformAchievement == null) {
                    AchievementStartReportingSingle(platformID, managerAchievement.completed, managerAchievement.percentCompleted);
                    return;
                } else if (managerAchievement.completed && !matchPlatformAchievement.completed && matchPlatformAchievement.percentCompleted < 100) {
                    AchievementStartReportingSingle(platformID, managerAchievement.completed, managerAchievement.percentCompleted);
                    return;
                } else if (managerAchievement.percentCompleted > matchPlatformAchievement.percentCompleted) {
                    AchievementStartReportingSingle(platformID, managerAchievement.completed, managerAchievement.percentCompleted);
                    return;
                }
            }
            _achievementCurrentlyReporting = false;
            if (_achievementUIAfterSync) {
                _achievementUIAfterSync = false;
                ShowAchievementUI();
            }
        }
        /// <summary>
        /// Linear search by exact ID; returns null when there is no list or no match.
        /// </summary>
        private IAchievement GetAchievementWithID(string id) {
            if (_achievementsCurrent == null) {
                return null;
            }
            for (int m = _achievementsCurrent.Length, i = 0; i < m; i++) {
                if (_achievementsCurrent[i].id == id) {
                    return _achievementsCurrent[i];
                }
            }
            return null;
        }

        private void AchievementStartReportingSingle(string id, bool complete, double percent) {

            UnityEngine.Debug.Log(this + " reporting achievement " + id);

            _achievementCurrentlyReporting = true;

            Srv_AchievementReport(id, complete, percent);
        }

        /// <summary>
        /// Completion callback for Srv_AchievementReport. On failure the chain stops and the
        /// list-fail event fires. On success the platform list takes the new percent, with an entry
        /// added if none exists, so later passes compare against it; then the next entry is tried.
        /// </summary>
        protected void AchievementFinishedReportingSingle(bool success, string id, bool complete, double percent) {
            if (!success) {
                SendAchievementListFail();
                _achievementCurrentlyReporting = false;
                return;
            }

			var matchPlatformAchievement = GetAchievementWithID(id);

            // Insert the new achievement into our current achievement array in case the
            // local achievement array is out of date or the achievement is new
            if (matchPlatformAchievement == null) {
                matchPlatformAchievement = new ManagerAchievement();
                matchPlatformAchievement.id = id;

                // Copied into a new array because arrays cannot grow.
                var achievementList = _achievementsCurrent == null ? new List<IAchievement>() : new List<IAchievement>(_achievementsCurrent);
                achievementList.Add(matchPlatformAchievement);
                _achievementsCurrent = achievementList.ToArray();
            }

            matchPlatformAchievement.percentCompleted = percent;

            AchievementDoNextSync();
        }

        protected virtual void Srv_AchievementReport(string id, bool complete, double percent) { }

        public bool AchievementUILoading() {
            return _achievementUIAfterSync;
        }

        /// <summary>
        /// While a report chain runs, the request waits in _achievementUIAfterSync. When signed
        /// out, it also starts sign-in. The end of the chain or a successful AuthenticatingFinished
        /// then shows the UI.
        /// </summary>
        public void ShowAchievementUI() {
            if (IsAuthenticated()) {
                if (_achievementCurrentlyReporting) {
                    _achievementUIAfterSync = true;
                } else {
                    Srv_ShowAchievementUI();
                }
            } else {
                _achievementUIAfterSync = true;
                AuthenticateNow();
            }
        }
        protected virtual void Srv_ShowAchievementUI() { }

        protected virtual AchievementM.AchievementIDPairing[] Srv_AchievementIDOverrides() {  return null; }
        /// <summary>
        /// Returns the platform ID of the first override pair whose local ID matches; an ID not in
        /// the list passes through unchanged.
        /// </summary>
        public string AchievementPlatformIDFromLocal(string localid) {
            if (_achievementOverrideIds == null) {
                return localid;
            } else {
                for (int m = _achievementOverrideIds.Length, i = 0; i < m; i++) {
                    if (_achievementOverrideIds[i].LocalID == localid) {
                        return _achievementOverrideIds[i].PlatformID;
                    }
                }
                return localid;
            }
        }
        /// <summary>
        /// Reverse of AchievementPlatformIDFromLocal, matching on the platform ID instead.
        /// </summary>
        public string AchievementLocalIDFromPlatform(string platformid) {
            if (_achievementOverrideIds == null) {
                return platformid;
            } else {
                for (int m = _achievementOverrideIds.Length, i = 0; i < m; i++) {
                    if (_achievementOverrideIds[i].PlatformID == platformid) {
                        return _achievementOverrideIds[i].LocalID;
                    }
                }
                return platformid;
            }
        }
        private void SendAchievementListFail() {
            if (OnAchievementListFail != null) {
                OnAchievementListFail(this);
            }
        }

        private void SendAchievementListSuccess() {
            if (OnAchievementListSuccess != null) {
                OnAchievementListSuccess(this);
            }
        }

        private void SendAchievementListBegin() {
            if (OnAchievementListBegin != null) {
                OnAchievementListBegin(this);
            }
        }

        /// <summary>
        /// Save Files
        /// </summary>
        public event ServiceEvent OnSaveFileFail;
        public event ServiceEvent OnSaveFileSuccess;
        public event ServiceEvent OnSaveFileBegin;

        public bool SaveFileHandled() {
            return Srv_SaveFileHandled();
        }
        /// <summary>
        /// Overridable defaults: whether Low-priority changes upload at all, the minimum number of
        /// seconds between uploads, and the most seconds since the last download before an upload
        /// needs a fresh download first.
        /// </summary>
        protected virtual bool Srv_SaveFileUploadsLowPriority() {
            return true;
        }
        protected virtual float Srv_SaveFileMinReuploadDelay() {
            return 20.0f;
        }
        protected virtual float Srv_SaveFileMaxUploadDelayAfterDownload() {
            return 60.0f;
        }

        /// <summary>
        /// Works like AchievementsDownload: it is ignored while a download is pending, and when
        /// signed out it only starts sign-in if forceLogin is set.
        /// </summary>
        public void SaveFileDownload(bool forceLogin) {

            if (_saveFileCurrentlyDownloading) {
                return;
            }

            if (IsAuthenticated()) {
                _saveFileCurrentlyDownloading = true;
                SendSaveFileBegin();
                Srv_SaveFileDownload();
            } else if (forceLogin) {
                AuthenticateNow();
            }

        }
        /// <summary>
        /// Sends a queued upload only after more than Srv_SaveFileMinReuploadDelay seconds (20 by
        /// default) have passed since the previous upload. A queued download runs only while no
        /// upload is in flight, so a download started here never overlaps an upload.
        /// </summary>
        private void SaveFileUpdate() {
            if (!Srv_SaveFileHandled()) {
                return;
            }

            if (_saveFileOnUpdateUpload) {
                DateTime now = DateTime.Now;
                if ((now - _saveFileTimeUploaded).TotalSeconds > Srv_SaveFileMinReuploadDelay()) {
                    _saveFileOnUpdateUpload = false;
                    SaveFileDoUpload();
                }
            }

            if (_saveFileOnUpdateDownload && !_saveFileCurrentlyUploading) {
                _saveFileOnUpdateDownload = false;
                SaveFileDownload(false);
            }
        }
        protected virtual void Srv_SaveFileDownload() { }
        /// <summary>
        /// Stores the downloaded bytes, which may be null, and the time. UploadSaveFile uses that
        /// time to judge whether the copy is fresh enough to upload over.
        /// </summary>
        protected void SaveFileFinishedDownloading(byte[] bytes) {
            _saveFileCurrentlyDownloading = false;
            _saveFileCurrent = bytes;
            _saveFileTimeDownloaded = DateTime.Now;
            SendSaveFileSuccess();
        }
        public byte[] GetCurrentSaveFile() {
            return _saveFileCurrent;
        }

        /// <summary>
        /// Drops unchanged bytes. High priority resets the last-upload time so the reupload delay
        /// is skipped, and Low priority is dropped if the service disallows it. If the last
        /// download is older than the allowed delay, a download is queued instead of the upload.
        /// Example: a download 90 seconds ago against the 60-second default queues a download, and
        /// the merge that follows can produce a new upload. Otherwise the bytes are queued and
        /// Update sends them.
        /// </summary>
        public void UploadSaveFile(byte[] uploadSaveFile, bool forceLogin, SaveGame.SaveChangedPriority priority) {
            if (ByteArrayCompare(_saveFileCurrent, uploadSaveFile)) {
                return;
            }

            if (priority == SaveGame.SaveChangedPriority.High) {
                _saveFileTimeUploaded = new DateTime(0L);
            } else if (priority == SaveGame.SaveChangedPriority.Low && !Srv_SaveFileUploadsLowPriority()) {
                return;
            }

            if (!IsAuthenticated()) {
                if (forceLogin) {
                    AuthenticateNow();
                }
                return;
            }

            DateTime now = DateTime.Now;
            if ((now - _saveFileTimeDownloaded).TotalSeconds > Srv_SaveFileMaxUploadDelayAfterDownload()) {
                _saveFileOnUpdateDownload = true;
                return;
            }

            if (_saveFileCurrentlyDownloading) {
                return;
            }

            // The new bytes are not queued while an upload is in flight. A download is queued
            // instead; Update runs it after the upload ends, and the merge that follows can upload
            // again.
            if (_saveFileCurrentlyUploading) {
                _saveFileOnUpdateDownload = true;
                return;
            }

            _saveFileUploading = uploadSaveFile;
            _saveFileCurrentlyUploading = true;
            _saveFileOnUpdateUpload = true;

        }
        /// <summary>
        /// Stamps the time before sending, so the reupload delay counts from the start of this
        /// upload.
        /// </summary>
        private void SaveFileDoUpload() {

            _saveFileTimeUploaded = DateTime.Now;
            if (_saveFileUploading == null) {
                _saveFileCurrentlyUploading = false;
                return;
            }

            Srv_SaveFileUpload(_saveFileUploading);
        }
        protected virtual void Srv_SaveFileUpload(byte[] saveFile) { }
        /// <summary>
        /// Clearing the flag lets a queued download run in Update; the uploaded bytes do not
        /// replace _saveFileCurrent.
        /// </summary>
        protected void SaveFileFinishedUploading() {
            _saveFileCurrentlyUploading = false;
        }

        /// <summary>
        /// Element-wise equality that handles null: two nulls are equal, a single null is not, and
        /// otherwise the lengths and then each byte must match.
        /// </summary>
        protected static bool ByteArrayCompare(byte[] a1, byte[] a2) {

            if (a1 == null && a2 == null) {
                return true;
            }
            if (a1 == null) {
                return false;
            }
            if (a2 == null) {
                return false;
            }

            if (a1.Length != a2.Length)
                return false;
            for (int i = 0; i < a1.Length; i++) {
                if (a1[i] != a2[i])
                    return false;
            }

            return true;
        }

        private void SendSaveFileFail() {
            if (OnSaveFileFail != null) {
                OnSaveFileFail(this);
            }
        }

        private void SendSaveFileSuccess() {
            if (OnSaveFileSuccess != null) {
                OnSaveFileSuccess(this);
            }
        }

        private void SendSaveFileBegin() {
            if (OnSaveFileBegin != null) {
                OnSaveFileBegin(this);
            }
        }


    }
}
