using UnityEngine;
using LandeTor;

/// <summary>
/// A component for changing the GUID of a level while in the level editor.
/// </summary>
public class AdminLevelName: MonoBehaviour
{

    [SerializeField]
    private KamiPopupTextField _text;
    private AbstractLevelSelectScreen _screen;
    private string _lastString;

    void Awake()
    {
        // Non-admin users never see this object; Destroy takes effect at the end of the frame, so
        // Start may still run once.
        if (!AdminSettings.GetIsAdmin())
        {
            Destroy(gameObject);
        }
    }

    void Start()
    {
        _screen = FindObjectOfType<AbstractLevelSelectScreen>();
        // Editing is allowed only while an admin-edit level list is shown.
        _text.InputEnabled = _screen != null && _screen.GetLevelListID() != null && _screen.GetLevelListID().Type == LevelType.AdminEdit;
    }

    void Update()
    {
        if (_text == null || _screen == null) return;

        // Set the text to the target level GUID.
        string newGUID = _screen.LevelInFocus == null ? "?" : _screen.LevelInFocus.GUID;
        // The text is only rewritten when the GUID changes, not every frame.
        if (_lastString != newGUID)
        {
            _lastString = newGUID;
            _text.SetString(_lastString);
        }
    }
}
