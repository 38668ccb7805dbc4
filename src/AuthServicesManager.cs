/*
 * Sets up the game's login, achievement and save handling on one object. Awake adds an achievement
 * manager and a save manager, builds a player-prefs service and a Google Play service, names
 * Google Play as the main achievement service, and passes the same array to both managers' Init.
 * OnDestroy shuts down the achievement manager.
 */
using AchievementM;
using AuthServices;
using UnityEngine;

public class AuthServicesManager : SingletonBehaviour<AuthServicesManager> {
    public AchievementManager AchievementManager;
    public Kami2Save SaveGameManger;

    public static string SAVE_SHOULD_AUTO_LOGIN = "ASMShdAutoLgn";

    private BaseAuthService[] _authServices;

    protected override void Awake() {
        base.Awake();
        // A scene loaded again brings another copy: the one made first is kept.
        if (_instance != this) {
            Destroy(gameObject);
            // Returning here keeps the copy being destroyed from adding components or services.
            return;
        }
        AchievementManager = gameObject.AddComponent<AchievementManager>();
        SaveGameManger = gameObject.AddComponent<Kami2Save>();

        var baseauths = new System.Collections.Generic.List<BaseAuthService>();
        var spp = gameObject.AddComponent<ServicePlayerPrefsWrapper>();
        baseauths.Add(spp);
        var sgp = gameObject.AddComponent<ServiceGooglePlay>();
        baseauths.Add(sgp);

        AchievementManager.SetMainAchievementService(sgp);
        Debug.Log("Setting Main Achievement Service Google");

        // Both managers get this same array, with the player-prefs service first and Google Play
        // second.
        _authServices = baseauths.ToArray();

        AchievementManager.Init(_authServices);
        SaveGameManger.Init(_authServices);
    }

    protected override void OnDestroy() {
        // On a copy destroyed in Awake, this field may never have been set.
        if (AchievementManager != null) {
            AchievementManager.Destroy();
        }
        base.OnDestroy();        
    }
}
