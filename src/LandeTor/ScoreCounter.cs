/*
 * Shows the number of completed story levels from the save manager in a child text label. It
 * refreshes at startup and again each time the level screen raises its back-button event.
 */
using LandeTor;
using TMPro;
using UnityEngine;

namespace LandeTor
{
    public class ScoreCounter : MonoBehaviour
    {
        private TextMeshProUGUI _text;
        private LevelScreen _levelScreen;
        private void Awake()
        {
            _levelScreen = FindObjectOfType<LevelScreen>();
            _text = GetComponentInChildren<TextMeshProUGUI>();
            // This subscription is removed in OnDestroy. UpdateScore ignores the event's bool.
            _levelScreen.EventBackButtonPressed += UpdateScore;
            UpdateScore(false);
        }

        private void UpdateScore(bool deleted)
        {
            _text.text = AbstractSingleton<SaveLoadManager>.Instance.GetStoryLevelsComplete().ToString();
        }

        private void OnDestroy()
        {
            _levelScreen.EventBackButtonPressed -= UpdateScore;
        }
    }
}
