/*
 * Answers the auth service's Srv_ requests from state held in this process. Sign-in copies
 * SignInAllowed, achievement progress sits in a static dictionary keyed by id, and the cloud save
 * is a static byte array. Because those two are static, a later instance sees earlier reports and
 * uploads, while _signedIn belongs to each instance and starts false. Authentication, achievement
 * and save requests each call their base finishing callback before returning. While signed out,
 * achievement requests report null or failure and an upload is dropped yet still reported as
 * finished; save download does not check sign-in.
 */
using System;
using System.Collections.Generic;
using AchievementM;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace AuthServices
{
    /// <summary>
    /// Plain stand-in for the platform sign-in service (Google Play Games): its account, achievements
    /// and cloud save live in this process. Sign-in fails unless a test allows it with
    /// SignInAllowed, so by default the player is never signed in.
    /// </summary>
    public class ServiceGooglePlay : BaseAuthService
    {
        /// <summary>
        /// Whether the platform accepts a sign-in; only a test sets it.
        /// </summary>
        public static bool SignInAllowed = false;

        /// <summary>
        /// Keyed by the id passed to Srv_AchievementReport; Srv_AchievementsDownload hands out
        /// copies, so callers cannot change the stored entries.
        /// </summary>
        private static readonly Dictionary<string, ManagerAchievement> _platformAchievements = new Dictionary<string, ManagerAchievement>();
        /// <summary>
        /// Null until a signed-in upload, and Srv_SaveFileDownload then answers null.
        /// </summary>
        private static byte[] _cloudSave = null;

        private bool _signedIn = false;

        /// <summary>
        /// Each of the 36 rows pairs the game's achievement key (column 0) with the platform id
        /// (column 1); Srv_AchievementIDOverrides reads them row by row, so the column order
        /// matters.
        /// </summary>
        private static readonly string[,] ACHIEVEMENT_IDS =
        {
            { "story1", GPGSIds.achievement_tyro }, { "story2", GPGSIds.achievement_apprentice }, { "story3", GPGSIds.achievement_grasshopper },
            { "story4", GPGSIds.achievement_adept }, { "story5", GPGSIds.achievement_sage }, { "story6", GPGSIds.achievement_elder },
            { "story7", GPGSIds.achievement_guru }, { "story8", GPGSIds.achievement_master }, { "story9", GPGSIds.achievement_zen_master },
            { "daily1", GPGSIds.achievement_challenger }, { "daily2", GPGSIds.achievement_defier }, { "daily3", GPGSIds.achievement_defeater },
            { "daily4", GPGSIds.achievement_vanquisher }, { "daily5", GPGSIds.achievement_conqueror }, { "daily6", GPGSIds.achievement_champion },
            { "daily7", GPGSIds.achievement_hero }, { "daily8", GPGSIds.achievement_legend }, { "daily9", GPGSIds.achievement_perfectionist },
            { "explore1", GPGSIds.achievement_tinkerer }, { "explore2", GPGSIds.achievement_wanderer }, { "explore3", GPGSIds.achievement_rambler },
            { "explore4", GPGSIds.achievement_traveler }, { "explore5", GPGSIds.achievement_voyager }, { "explore6", GPGSIds.achievement_explorer },
            { "explore7", GPGSIds.achievement_wayfarer }, { "explore8", GPGSIds.achievement_pioneer }, { "explore9", GPGSIds.achievement_globetrotter },
            { "endless1", GPGSIds.achievement_watcher }, { "endless2", GPGSIds.achievement_guard }, { "endless3", GPGSIds.achievement_ward },
            { "endless4", GPGSIds.achievement_ranger }, { "endless5", GPGSIds.achievement_custodian }, { "endless6", GPGSIds.achievement_defender },
            { "endless7", GPGSIds.achievement_protector }, { "endless8", GPGSIds.achievement_preserver }, { "endless9", GPGSIds.achievement_guardian }
        };

        protected override bool Srv_AuthAutoLoginIfLastSuccess()
        {
            return true;
        }

        protected override string Srv_UniqueSaveID()
        {
            return "GooglePlay";
        }

        protected override bool Srv_IsAuthenticated()
        {
            return _signedIn;
        }

        protected override void Srv_DoAsyncAuthentication()
        {
            // SignInAllowed is read only here, so changing it affects the next authentication, not
            // the current state.
            _signedIn = SignInAllowed;
            Debug.Log("Google Play sign-in " + (_signedIn ? "succeeded" : "refused"));
            AuthenticatingFinished(_signedIn);
        }

        protected override bool Srv_AchievementsHandled()
        {
            return true;
        }

        protected override bool Srv_SaveFileHandled()
        {
            return true;
        }

        protected override AchievementIDPairing[] Srv_AchievementIDOverrides()
        {
            // GetLength(0) is the row count, giving one pairing per row.
            AchievementIDPairing[] pairs = new AchievementIDPairing[ACHIEVEMENT_IDS.GetLength(0)];
            for (int i = 0; i < pairs.Length; i++)
            {
                pairs[i] = new AchievementIDPairing(ACHIEVEMENT_IDS[i, 0], ACHIEVEMENT_IDS[i, 1]);
            }
            return pairs;
        }

        protected override void Srv_AchievementsDownload()
        {
            // Signed out answers null rather than an empty array.
            if (!_signedIn)
            {
                AchievementsFinishedDownloading(null);
                return;
            }
            // Each entry is copied field by field so later reports do not change what the caller
            // holds.
            List<IAchievement> copies = new List<IAchievement>();
            foreach (ManagerAchievement stored in _platformAchievements.Values)
            {
                ManagerAchievement copy = new ManagerAchievement();
                copy.id = stored.id;
                copy.percentCompleted = stored.percentCompleted;
                copy.completed = stored.completed;
                copy.lastReportedDate = stored.lastReportedDate;
                copies.Add(copy);
            }
            AchievementsFinishedDownloading(copies.ToArray());
        }

        protected override void Srv_AchievementReport(string id, bool complete, double percent)
        {
            if (!_signedIn)
            {
                AchievementFinishedReportingSingle(false, id, complete, percent);
                return;
            }
            ManagerAchievement stored;
            if (!_platformAchievements.TryGetValue(id, out stored))
            {
                stored = new ManagerAchievement();
                stored.id = id;
                _platformAchievements[id] = stored;
            }
            // Progress only rises: stored 40 with a report of 25 stays 40, and a complete report
            // sets 100 whatever percent says; completed never returns to false, while the date
            // changes on every report.
            stored.percentCompleted = Math.Max(stored.percentCompleted, complete ? 100.0 : percent);
            stored.completed = stored.completed || complete;
            stored.lastReportedDate = DateTime.Now;
            AchievementFinishedReportingSingle(true, id, complete, percent);
        }

        protected override void Srv_ShowAchievementUI()
        {
            Debug.Log("Google Play achievements screen requested");
        }

        protected override void Srv_SaveFileDownload()
        {
            // A clone, so changes to the returned bytes cannot reach the stored save.
            SaveFileFinishedDownloading(_cloudSave == null ? null : (byte[])_cloudSave.Clone());
        }

        protected override void Srv_SaveFileUpload(byte[] saveFile)
        {
            // An upload while signed out is not kept, yet the finish callback below still runs.
            if (_signedIn)
            {
                _cloudSave = (byte[])saveFile.Clone();
            }
            SaveFileFinishedUploading();
        }
    }
}
