/*
 * Keeps the achievements button in step with the main achievement service's sign-in state. When
 * enabled, it takes that service from AuthServicesManager, subscribes to its begin, success and
 * fail events, and redraws; Update also redraws every five seconds. UpdateVisuals either dims the
 * image and shows a loading object while signing in or loading the achievement UI, or picks the
 * iOS or Android sprite for the signed-in or signed-out state.
 */
using UnityEngine;
using UnityEngine.UI;
using AuthServices;

public class AchievementListShowButtonVisual : MonoBehaviour {
    [SerializeField] private Sprite Sprite_NotAuthenticated_IOS;
    [SerializeField] private Sprite Sprite_Authenticated_IOS;

    [SerializeField] private Sprite Sprite_NotAuthenticated_Android;
    [SerializeField] private Sprite Sprite_Authenticated_Android;

    [SerializeField] private GameObject _spriteLoading;

    [SerializeField] private UnityEngine.UI.Image Image;

    private bool _authenticated;

    private float _timeSpent;
    /// <summary>
    /// Seconds between polling redraws, so the button also follows changes that raise none of the
    /// three events.
    /// </summary>
    private float _timeTillUpdate = 5.0f;

    private AuthServices.BaseAuthService _service;

    private void OnEnable() {
        // The main service must already be set on the manager, since subscribing on a null service
        // throws here.
        _service = AbstractSingleton<AuthServicesManager>.Instance.AchievementManager.GetMainAchievementService();

        _service.OnAuthenticateBegin += HandleAuthenticateChanged;
        _service.OnAuthenticateSuccess += HandleAuthenticateChanged;
        _service.OnAuthenticateFail += HandleAuthenticateChanged;

        UpdateVisuals();
    }

    /// <summary>
    /// Unsubscribes so that service events no longer redraw a disabled button.
    /// </summary>
    private void OnDisable() {
        if (_service != null) {
            _service.OnAuthenticateBegin -= HandleAuthenticateChanged;
            _service.OnAuthenticateSuccess -= HandleAuthenticateChanged;
            _service.OnAuthenticateFail -= HandleAuthenticateChanged;
        }
    }

    private void Update() {
        if (gameObject.activeInHierarchy) {
            _timeSpent += Time.deltaTime;
            if (_timeSpent >= _timeTillUpdate) {
                _timeSpent = 0;
                UpdateVisuals();
            }
        }
    }

    private void UpdateVisuals() {
        // Full opacity and a hidden loading object are the defaults; only the loading case below
        // overrides them.
        Image.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
        _spriteLoading.SetActive(false);

        if (_service != null && (_service.IsAuthenticating() || _service.AchievementUILoading())) {
            Image.color = new Color(1.0f, 1.0f, 1.0f, 0.5f);
            _spriteLoading.SetActive(true);
        }
        else if (_service != null && _service.IsAuthenticated()) {
            // On platforms other than iOS and Android the sprite is left as it was, and only the
            // colour reset applies.
            if (Application.platform == RuntimePlatform.IPhonePlayer) {
                Image.sprite = Sprite_Authenticated_IOS;
            }
            else if (Application.platform == RuntimePlatform.Android) {
                Image.sprite = Sprite_Authenticated_Android;
            }
        }
        else {
            if (Application.platform == RuntimePlatform.IPhonePlayer) {
                Image.sprite = Sprite_NotAuthenticated_IOS;
            }
            else if (Application.platform == RuntimePlatform.Android) {
                Image.sprite = Sprite_NotAuthenticated_Android;
            }
        }
    }

    private void HandleAuthenticateChanged(AuthServices.BaseAuthService service) {
        UpdateVisuals();
    }
}
