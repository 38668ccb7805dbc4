// Stand-in for the Vuforia AR SDK: there is no camera here. The runtime records what was asked of
// it, and a trackable reports the status a test or the host gives it through SetStatus.
using System.Collections.Generic;
using UnityEngine;

namespace Vuforia
{
    public interface IUnityPlayer
    {
    }

    public class NullUnityPlayer : IUnityPlayer
    {
    }

    public class AndroidUnityPlayer : IUnityPlayer
    {
    }

    public class IOSUnityPlayer : IUnityPlayer
    {
    }

    public class PlayModeUnityPlayer : IUnityPlayer
    {
    }

    public class WSAUnityPlayer : IUnityPlayer
    {
    }

    public static class VuforiaUnity
    {
        public static bool StandardParametersSet { get; private set; }

        public static void SetStandardInitializationParameters()
        {
            // Only sets a flag here, while the real SDK's call hands the standard initialization
            // parameters to its native engine.
            StandardParametersSet = true;
        }
    }

    public static class VuforiaRuntimeUtilities
    {
        public static bool IsPlayMode()
        {
            return Application.isEditor;
        }

        public static bool IsWSARuntime()
        {
            return Application.platform == RuntimePlatform.WSAPlayerX86
                || Application.platform == RuntimePlatform.WSAPlayerX64
                || Application.platform == RuntimePlatform.WSAPlayerARM;
        }
    }

    public class VuforiaRuntime
    {
        private static VuforiaRuntime _instance;

        public static VuforiaRuntime Instance
        {
            get { return _instance ?? (_instance = new VuforiaRuntime()); }
        }

        public IUnityPlayer Player { get; private set; }
        public bool HasInitialized { get; private set; }

        public void InitPlatform(IUnityPlayer player)
        {
            Player = player;
        }

        public void InitVuforia()
        {
            // Only records whether InitPlatform was given a player, while the real SDK's
            // InitVuforia starts the engine's initialization. Here nothing starts.
            HasInitialized = Player != null;
        }
    }

    public class VuforiaAbstractConfiguration : ScriptableObject
    {
        public class GenericVuforiaConfiguration
        {
            public bool DelayedInitialization;
        }

        private static VuforiaAbstractConfiguration _instance;

        public GenericVuforiaConfiguration Vuforia = new GenericVuforiaConfiguration();

        public static VuforiaAbstractConfiguration Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = Resources.Load<VuforiaAbstractConfiguration>("VuforiaConfiguration") ?? CreateInstance<VuforiaAbstractConfiguration>();
                }
                return _instance;
            }
        }
    }

    public interface ITrackableEventHandler
    {
        void OnTrackableStateChanged(TrackableBehaviour.Status previousStatus, TrackableBehaviour.Status newStatus);
    }

    public class TrackableBehaviour : MonoBehaviour
    {
        public enum Status
        {
            NOT_FOUND = -1,
            UNKNOWN = 0,
            UNDEFINED = 1,
            DETECTED = 2,
            TRACKED = 3,
            EXTENDED_TRACKED = 4
        }

        [SerializeField] protected string mTrackableName = "";
        private readonly List<ITrackableEventHandler> _handlers = new List<ITrackableEventHandler>();

        public Status CurrentStatus { get; private set; } = Status.UNKNOWN;

        /// <summary>
        /// The name in the target database; a target given none is known by its object's name.
        /// </summary>
        public string TrackableName
        {
            get { return string.IsNullOrEmpty(mTrackableName) ? name : mTrackableName; }
        }

        public void RegisterTrackableEventHandler(ITrackableEventHandler handler)
        {
            _handlers.Add(handler);
            handler.OnTrackableStateChanged(Status.UNKNOWN, CurrentStatus);
        }

        /// <summary>
        /// The host points the camera at the printed target of that name: it is tracked (made, named
        /// after it, if the scene holds none), and a target seen before is lost.
        /// </summary>
        public static void See(string trackableName)
        {
            TrackableBehaviour seen = null;
            foreach (TrackableBehaviour target in FindObjectsOfType<TrackableBehaviour>())
            {
                if (target.TrackableName == trackableName)
                {
                    seen = target;
                }
                else if (target.CurrentStatus > Status.UNDEFINED)
                {
                    target.SetStatus(Status.NOT_FOUND);
                }
            }
            if (seen == null)
            {
                seen = new GameObject(trackableName).AddComponent<TrackableBehaviour>();
            }
            seen.SetStatus(Status.TRACKED);
        }

        /// <summary>
        /// What the camera would report: the handlers hear the change.
        /// </summary>
        public void SetStatus(Status status)
        {
            Status previous = CurrentStatus;
            CurrentStatus = status;
            foreach (ITrackableEventHandler handler in _handlers.ToArray())
            {
                handler.OnTrackableStateChanged(previous, status);
            }
        }
    }

    public class WireframeBehaviour : MonoBehaviour
    {
    }

    public class VideoBackgroundAbstractBehaviour : MonoBehaviour
    {
    }

    public class VirtualButtonAbstractBehaviour : MonoBehaviour
    {
    }

    public class VuMarkAbstractBehaviour : TrackableBehaviour
    {
    }

    public class WordAbstractBehaviour : TrackableBehaviour
    {
    }
}
