/*
 * Merges achievement progress from the game and from each auth service into one list of
 * ManagerAchievement records keyed by local ID, then pushes that list to every service. Init must
 * run first: it creates the list, subscribes to list-download success on services that handle
 * achievements, starts their downloads and syncs. AchievementProgress and the download callback
 * both only move progress forward, so a completed record stays completed and a lower percentage is
 * ignored.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;
using Parse;
using DG.Tweening;
using System.Linq;
using AuthServices;

namespace AchievementM {
    public class AchievementManager : MonoBehaviour {
        private AuthServices.BaseAuthService[] _services;

        /// <summary>
        /// One record per local ID, because a record is added only after FindManagerAchievement
        /// finds none.
        /// </summary>
        private List<ManagerAchievement> _achievements;

        private BaseAuthService _mainAchievementService;

        /// <summary>
        /// Calling Init again replaces the list and drops any progress recorded so far.
        /// </summary>
        public void Init(AuthServices.BaseAuthService[] services) {
            _achievements = new List<ManagerAchievement>();

            _services = services;
            foreach (var service in _services) {
                if (service.AchievementsHandled()) {
                    service.OnAchievementListSuccess += HandleAchievementListSuccess;
                    service.AchievementsDownload(false);
                }
            }

            // The list is empty at this point, so this pushes nothing unless a download callback
            // has already added records.
            SyncAllAchievementServices();
        }

        public void SetMainAchievementService(BaseAuthService service) {
            _mainAchievementService = service;
        }

        public BaseAuthService GetMainAchievementService() {
            return _mainAchievementService;
        }

        public void ShowAchievementUI() {
            Debug.Log("Achievement Manager ShowAchievementUI - Start");
            if (_mainAchievementService != null) {
                Debug.Log("Achievement Manager ShowAchievementUI - Main Achievemnt Service");
                _mainAchievementService.ShowAchievementUI();
            }
        }

        /// <summary>
        /// Removes the handler from every non-null service, including ones never subscribed, which
        /// C# event removal tolerates.
        /// </summary>
        public void Destroy() {
            if (_services != null) {
                foreach (var service in _services) {
                    if (service != null) {
                        service.OnAchievementListSuccess -= HandleAchievementListSuccess;
                    }
                }
            }
        }

        private void Update() {

        }
        /// <summary>
        /// Records game-side progress and syncs only when something changed. With a stored 40, a
        /// percentage of 30 returns early, 60 raises it to 60 and syncs, and complete set to true
        /// sets 100 and completed, then syncs. A call on an already completed record returns early
        /// whatever the arguments.
        /// </summary>
        public void AchievementProgress(AchievementInfoEntry achievement, bool complete, double percentage) {
            Debug.Log("add achievement: " + achievement.LocalID);

            var managerAchievement = FindManagerAchievement(achievement.LocalID);

            // A new record starts at 0, so a first call with complete false and percentage 0 adds
            // it to the list but returns before syncing.
            if (managerAchievement == null) {
                managerAchievement = new ManagerAchievement();
                managerAchievement.id = achievement.LocalID;

                _achievements.Add(managerAchievement);
            }

            if (!managerAchievement.completed) {
                if (complete) {
                    managerAchievement.completed = true;
                    managerAchievement.percentCompleted = 100;
                }
                else {
                    if (managerAchievement.percentCompleted < percentage) {
                        managerAchievement.percentCompleted = percentage;
                    }
                    else {
                        return;
                    }
                }
            }
            else {
                return;
            }

            SyncAllAchievementServices();
        }

        /// <summary>
        /// Folds a service's downloaded achievements into the merged list, translating each
        /// platform ID to a local ID through that service. A null download returns before syncing.
        /// Otherwise the sync runs even when nothing changed, sending the merged state back to
        /// every service, including the one reporting.
        /// </summary>
        private void HandleAchievementListSuccess(BaseAuthService service) {
            List<ManagerAchievement> updatedAchievements = null;
            IAchievement[] platformAchievements = service.AchievementsCurrent();

            if (platformAchievements == null) {
                return;
            }

            foreach (var platformAchievement in platformAchievements) {
                var localID = service.AchievementLocalIDFromPlatform(platformAchievement.id);
                var managerAchievement = FindManagerAchievement(localID);

                if (managerAchievement == null) {
                    managerAchievement = new ManagerAchievement();
                    managerAchievement.id = localID;

                    _achievements.Add(managerAchievement);
                }

                if (!managerAchievement.completed) {
                    if (platformAchievement.completed) {
                        managerAchievement.completed = true;
                        managerAchievement.percentCompleted = 100;

                        if (updatedAchievements == null) {
                            updatedAchievements = new List<ManagerAchievement>();
                        }

                        updatedAchievements.Add(managerAchievement);
                    }
                    else {
                        // Only a higher platform percentage is taken: 70 replaces a stored 50,
                        // while a platform 30 against 50 leaves the record alone.
                        if (platformAchievement.percentCompleted > managerAchievement.percentCompleted) {
                            managerAchievement.percentCompleted = platformAchievement.percentCompleted;

                            if (updatedAchievements == null) {
                                updatedAchievements = new List<ManagerAchievement>();
                            }

                            updatedAchievements.Add(managerAchievement);
                        }
                    }
                }
            }

            if (updatedAchievements != null) {
                Debug.Log("Updated " + updatedAchievements.Count + " Achievements from " + service);
            }
           
            SyncAllAchievementServices();
        }

        private ManagerAchievement FindManagerAchievement(string id) {
            for (int i = 0; i < _achievements.Count; i++) {
                if (_achievements[i].id == id) {
                    return _achievements[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Pushes the merged list to every stored service, not only the ones subscribed in Init.
        /// With a null or empty list nothing is sent.
        /// </summary>
        public void SyncAllAchievementServices() {
            Debug.Log("_DoSyncAllAchievementServices");

            if (_achievements == null || _achievements.Count == 0) {
                return;
            }

            // ToArray fixes which records are sent, but the records themselves are shared objects,
            // so later changes to their progress show through the array.
            var achievementsCopy = _achievements.ToArray();

            for (int i = 0; i < _services.Length; i++) {
                _services[i].AchievementsSyncWithManager(achievementsCopy, false);
            }
        }
    }
}
