/*
 * Keeps the save file and achievement progress in PlayerPrefs on the device. The service is always
 * authenticated, and each request reads or writes PlayerPrefs and calls its finishing callback
 * before returning, saving PlayerPrefs after every write. The save file is stored as one Base64
 * string; achievements are a string array kept through PlayerPrefsX, which every report loads in
 * full, updates and writes back whole.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace AuthServices
{
    /// <summary>
    /// The device's own save and achievement store, kept in PlayerPrefs. It is always signed in and
    /// answers every request at once, so local progress is written without delay.
    /// </summary>
    public class ServicePlayerPrefsWrapper : BaseAuthService
    {
        /// <summary>
        /// Changing either key leaves data stored under the old key unread.
        /// </summary>
        private const string SAVE_FILE_KEY = "SPPW_SaveFile";
        private const string ACHIEVEMENTS_KEY = "SPPW_Achievements";

        protected override bool Srv_AuthAutoLoginIfLastSuccess()
        {
            return false;
        }

        protected override string Srv_UniqueSaveID()
        {
            return "PlayerPrefs";
        }

        protected override bool Srv_IsAuthenticated()
        {
            return true;
        }

        protected override void Srv_DoAsyncAuthentication()
        {
            AuthenticatingFinished(true);
        }

        protected override bool Srv_AchievementsHandled()
        {
            return true;
        }

        protected override bool Srv_SaveFileHandled()
        {
            return true;
        }

        protected override float Srv_SaveFileMinReuploadDelay()
        {
            return 0f;
        }

        protected override float Srv_SaveFileMaxUploadDelayAfterDownload()
        {
            return float.MaxValue;
        }

        protected override void Srv_AchievementsDownload()
        {
            AchievementsFinishedDownloading(LoadAchievements().ToArray());
        }

        /// <summary>
        /// Progress is only raised, never lowered, and a completed entry stays completed.
        /// </summary>
        protected override void Srv_AchievementReport(string id, bool complete, double percent)
        {
            // The list is read fresh from PlayerPrefs on every report; with duplicate ids the loop
            // has no break, so the last match is the one updated.
            List<IAchievement> achievements = LoadAchievements();
            ManagerAchievement stored = null;
            for (int i = 0; i < achievements.Count; i++)
            {
                if (achievements[i].id == id)
                {
                    // LoadAchievements only creates ManagerAchievement entries, so this cast
                    // holds.
                    stored = (ManagerAchievement)achievements[i];
                }
            }
            if (stored == null)
            {
                stored = new ManagerAchievement();
                stored.id = id;
                achievements.Add(stored);
            }
            // Stored 60 and a report of 30 keeps 60; a complete report gives 100.
            stored.percentCompleted = Math.Max(stored.percentCompleted, complete ? 100.0 : percent);
            stored.completed = stored.completed || complete;
            stored.lastReportedDate = DateTime.Now;
            SaveAchievements(achievements);

            AchievementFinishedReportingSingle(true, id, complete, percent);
        }

        protected override void Srv_SaveFileDownload()
        {
            byte[] bytes = null;
            // A missing key and an unreadable Base64 string both answer null, the same as having
            // no save.
            if (PlayerPrefs.HasKey(SAVE_FILE_KEY))
            {
                try
                {
                    bytes = Convert.FromBase64String(PlayerPrefs.GetString(SAVE_FILE_KEY));
                }
                catch (FormatException)
                {
                    Debug.LogWarning("Stored save file unreadable, starting empty");
                }
            }
            SaveFileFinishedDownloading(bytes);
        }

        protected override void Srv_SaveFileUpload(byte[] saveFile)
        {
            // Base64 turns the bytes into text, since the save is kept as a PlayerPrefs string.
            PlayerPrefs.SetString(SAVE_FILE_KEY, Convert.ToBase64String(saveFile));
            PlayerPrefs.Save();
            SaveFileFinishedUploading();
        }

        /// <summary>
        /// Each entry is stored as "id|percent|completed".
        /// </summary>
        private static List<IAchievement> LoadAchievements()
        {
            List<IAchievement> achievements = new List<IAchievement>();
            string[] stored = PlayerPrefsX.GetStringArray(ACHIEVEMENTS_KEY);
            for (int i = 0; i < stored.Length; i++)
            {
                // "story3|50|0" gives id story3, 50 percent, not completed; an entry with other
                // than three parts, including an id holding '|', or with an unparsable percent is
                // skipped.
                string[] parts = stored[i].Split('|');
                double percent;
                if (parts.Length != 3 || !double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out percent))
                {
                    continue;
                }
                ManagerAchievement achievement = new ManagerAchievement();
                achievement.id = parts[0];
                achievement.percentCompleted = percent;
                achievement.completed = parts[2] == "1";
                achievements.Add(achievement);
            }
            return achievements;
        }

        private static void SaveAchievements(List<IAchievement> achievements)
        {
            string[] stored = new string[achievements.Count];
            for (int i = 0; i < achievements.Count; i++)
            {
                IAchievement a = achievements[i];
                // Invariant culture writes '.' as the decimal point, matching the parse in
                // LoadAchievements; lastReportedDate is not stored and is lost on reload.
                stored[i] = a.id + "|" + a.percentCompleted.ToString(CultureInfo.InvariantCulture) + "|" + (a.completed ? "1" : "0");
            }
            PlayerPrefsX.SetStringArray(ACHIEVEMENTS_KEY, stored);
            PlayerPrefs.Save();
        }
    }
}
