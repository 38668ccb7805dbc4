/*
 * Holds one achievement's merged progress for AchievementManager as an IAchievement. Its completed
 * getter latches: once the percentage reaches 100 the backing flag is set, so setting completed to
 * false still reads true while the percentage stays at or above 100. ReportProgress does nothing
 * and never calls its callback.
 */
using UnityEngine;
using System;
using UnityEngine.SocialPlatforms;

namespace AuthServices {

    public class ManagerAchievement : IAchievement {
        private string _id;
        private double _percentCompleted;
        private bool _completed;
        private bool _hidden;
        private DateTime _lastReportedDate;

        public ManagerAchievement() {

        }

        public string id {
            get { return _id; }
            set { _id = value; }
        }

        public double percentCompleted {
            get { return _percentCompleted; }
            set { _percentCompleted = value; }
        }

        public bool completed {
            get {
                if (_percentCompleted >= 100.0f) {
                    _completed = true;
                }

                return _completed;
            }
            set { _completed = value; }
        }

        public bool hidden {
            get { return _hidden; }
            set { _hidden = value; }
        }

        public DateTime lastReportedDate {
            get { return _lastReportedDate; }
            set { _lastReportedDate = value; }
        }

        public void ReportProgress(Action<bool> callback) {
        }
    }
}
