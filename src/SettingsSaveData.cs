using UnityEngine;

public class SettingsSaveData
{
	public SettingsSaveData()
	{

    }

    #region 音量设置
    /// <summary>
    /// 音量
    /// </summary>
    public void SaveVolume(float volume)
	{
        // Mute changes are reported only when the volume crosses between near zero (at most
        // 0.000001) and clearly audible (above 0.000002). For example, 0 to 0.5 reports unmuted
        // and 0.5 to 0 reports muted, but 0.5 to 0.8 reports nothing.
        var curVolume = GetVolume();
        if (curVolume <= 0.000001f && volume > 0.000002f)
        {
            AnalyticsManager.Instance.SettingChanged("Mute", false);
        }
        else if (curVolume > 0.000002 && volume < 0.000001f)
        {
            AnalyticsManager.Instance.SettingChanged("Mute", true);
        }
        // The new volume is stored even when no mute event was sent.
        PlayerPrefs.SetFloat(SaveKeys.VOLUME_KEY, volume);
		PlayerPrefs.Save();
	}

	/// <summary>
	/// 音量
	/// </summary>
	public float GetVolume()
	{
		if(PlayerPrefs.HasKey(SaveKeys.VOLUME_KEY)){
			return PlayerPrefs.GetFloat(SaveKeys.VOLUME_KEY);
		}
		// With no volume saved yet, full volume is assumed.
		return 1f;
	}
    #endregion

    #region 省电模式

    public void SaveLowPowerMode(bool value)
    {
        // Compares with the effective current value, including the memory-based default, so
        // picking that default again stores and reports nothing.
        var curMode = GetLowPowerMode();
        if(curMode != value)
        {
            AnalyticsManager.Instance.SettingChanged("LowPower", value);
            PlayerPrefsX.SetBool(SaveKeys.LOW_POWER_MODE_KEY, value);
        }
    }

    public bool GetLowPowerMode() 
    {
        if (PlayerPrefs.HasKey(SaveKeys.LOW_POWER_MODE_KEY))
        {
            return PlayerPrefsX.GetBool(SaveKeys.LOW_POWER_MODE_KEY);
        }
        // The default is not stored, so it is worked out again on each call: a device reporting
        // 1024 MB of system memory defaults to true and one reporting 4096 MB to false.
        if(SystemInfo.systemMemorySize < 2048)
        {
            return true;
        }
        return false;
    }

    #endregion

    #region 色盲模式

    public void SaveColourBlindMode(bool value)
    {
        var curMode = GetColourBlindMode();
        if(curMode != value)
        {
            AnalyticsManager.Instance.SettingChanged("ColorBlind", value);
            PlayerPrefsX.SetBool(SaveKeys.COLOUR_BLIND_MODE_KEY, value);
            PlayerPrefs.Save();
        }
    }

    public bool GetColourBlindMode()
    {
        if (PlayerPrefs.HasKey(SaveKeys.COLOUR_BLIND_MODE_KEY))
        {
            return PlayerPrefsX.GetBool(SaveKeys.COLOUR_BLIND_MODE_KEY);
        }
        return false;
    }

    #endregion

    #region 关卡内是否播放音乐

    public void SaveDisableMusicInLevel(bool value)
    {
        // Only changes are written, and unlike the other settings no analytics event is sent.
        var curMode = GetDisableMusicInLevel();
        if (curMode != value)
        {
            PlayerPrefsX.SetBool(SaveKeys.DISABLE_MUSIC_IN_LEVEL_KEY, value);
        }
    }

    public bool GetDisableMusicInLevel()
    {
        if (PlayerPrefs.HasKey(SaveKeys.DISABLE_MUSIC_IN_LEVEL_KEY))
        {
            return PlayerPrefsX.GetBool(SaveKeys.DISABLE_MUSIC_IN_LEVEL_KEY);
        }
        // Defaults to true when nothing has been saved.
        return true;
    }

    #endregion
}
