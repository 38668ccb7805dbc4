using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using AuthServices;
using KamiSaving;
using LandeTor;
using SaveGame;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts from an empty engine with a data folder of its own, as a new process.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected readonly string DataPath;

    protected GameTest()
    {
        DataPath = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
        Host.Reset();
        Host.DataPath = DataPath;
        NewProcess();
    }

    /// <summary>
    /// A new process holds none of the game's static state: the intro has not played, the store is
    /// not connected, no save is held in memory and the menu starts on its first page.
    /// </summary>
    protected static void NewProcess()
    {
        const BindingFlags statics = BindingFlags.NonPublic | BindingFlags.Static;
        Preloader.EVER_LOADED = false;
        typeof(BaseSaveGameManager<KamiSaveState>).GetField("_state", statics).SetValue(null, null);
        typeof(Purchaser).GetField("m_StoreController", statics).SetValue(null, null);
        typeof(Purchaser).GetField("m_StoreExtensionProvider", statics).SetValue(null, null);
        typeof(ScreenshotUtils).GetField("_persistentDataPath", statics).SetValue(null, null);
        typeof(MainMenuHorizontalScreen).GetField("_lastPage", statics).SetValue(null, 0);
    }

    public virtual void Dispose()
    {
        Host.Reset();
        // The store and the platform's accounts outlive a device's restart, but not the test.
        StandInStore.Reset();
        ServiceGooglePlay.SignInAllowed = false;
        typeof(ServiceGooglePlay).GetField("_cloudSave", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        ((IDictionary<string, ManagerAchievement>)typeof(ServiceGooglePlay).GetField("_platformAchievements", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
        NewProcess();
        try
        {
            Directory.Delete(DataPath, true);
        }
        catch (IOException)
        {
        }
    }
}
