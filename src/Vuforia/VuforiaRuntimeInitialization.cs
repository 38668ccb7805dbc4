/*
 * Starts the Vuforia runtime at app launch through two Unity load hooks. Before the first scene
 * loads, it sets the standard parameters and gives the runtime a player object chosen for the
 * current platform. After the scene loads, it starts Vuforia unless the configuration asks for
 * delayed initialization.
 */
using UnityEngine;
// ReSharper disable once CheckNamespace

namespace Vuforia
{
    internal static class VuforiaRuntimeInitialization
    {
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        static void InitPlatform()
        {
            VuforiaUnity.SetStandardInitializationParameters();
            VuforiaRuntime.Instance.InitPlatform(CreateUnityPlayer());
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        static void InitVuforia()
        {
            // When DelayedInitialization is set, this hook does nothing and Vuforia startup is
            // left to other code.
            if (!VuforiaAbstractConfiguration.Instance.Vuforia.DelayedInitialization)
            {
                VuforiaRuntime.Instance.InitVuforia();
            }
        }

        static IUnityPlayer CreateUnityPlayer()
        {
            // The branches are tested in order and the first match wins; a platform that matches
            // none keeps the NullUnityPlayer.
            IUnityPlayer unityPlayer = new NullUnityPlayer();
            if (Application.platform == RuntimePlatform.Android)
            {
                unityPlayer = new AndroidUnityPlayer();
            }
            else if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                unityPlayer = new IOSUnityPlayer();
            }
            else if (VuforiaRuntimeUtilities.IsPlayMode())
            {
                unityPlayer = new PlayModeUnityPlayer();
            }
            else if (VuforiaRuntimeUtilities.IsWSARuntime())
            {
                unityPlayer = new WSAUnityPlayer();
            }

            return unityPlayer;
        }
    }
}
