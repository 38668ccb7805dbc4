/*
 * On Awake, sets TextMeshPro character spacing to zero when the current language code starts with
 * "ja" or "zh"; other languages keep their spacing.
 */
using UnityEngine;
using TMPro;

public class LanguageBasedSpacing : MonoBehaviour {

	void Awake ()
	{
	    bool isJapanese = I2.Loc.LocalizationManager.CurrentLanguageCode.IndexOf("ja") == 0;
	    bool isChinese = I2.Loc.LocalizationManager.CurrentLanguageCode.IndexOf("zh") == 0;
        if (isJapanese || isChinese)
	    {
	        var text = GetComponent<TextMeshProUGUI>();
            if (text != null) {
                text.characterSpacing = 0;
            }
	    }

    }

}
