/*
 * Two plain data holders: one pairs a local achievement ID with a platform ID, the other pairs a
 * display name with the local ID used as the progress key.
 */
using UnityEngine;
using System;
using UnityEngine.SocialPlatforms;

namespace AchievementM {
    public class AchievementIDPairing {
        public string LocalID;
        public string PlatformID;

        public AchievementIDPairing(string localID, string platformID) {
            LocalID = localID;
            PlatformID = platformID;
        }
    }

    public class AchievementInfoEntry {
        public string Name;
        public string LocalID;

        public AchievementInfoEntry(string name, string localID) {
            Name = name;
            LocalID = localID;
        }
    }
}
