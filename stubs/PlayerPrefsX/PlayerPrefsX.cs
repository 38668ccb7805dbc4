// Stands in for PlayerPrefsX (the ArrayPrefs2 helper): bool, DateTime and string array values kept in PlayerPrefs.
using System;
using System.Globalization;
using System.Text.Json;
using UnityEngine;

public static class PlayerPrefsX
{
	public static void SetBool(string name, bool value)
	{
		PlayerPrefs.SetInt(name, value ? 1 : 0);
	}

	public static bool GetBool(string name)
	{
		return PlayerPrefs.GetInt(name) == 1;
	}

	public static bool GetBool(string name, bool defaultValue)
	{
		return PlayerPrefs.HasKey(name) ? GetBool(name) : defaultValue;
	}

	public static void SetDateTime(string name, DateTime value)
	{
		PlayerPrefs.SetString(name, value.ToBinary().ToString(CultureInfo.InvariantCulture));
	}

	/// <summary>
	/// False, with DateTime.MinValue, when nothing readable is stored under the name.
	/// </summary>
	public static bool GetDateTime(string name, out DateTime value)
	{
		long binary;
		if (PlayerPrefs.HasKey(name) && long.TryParse(PlayerPrefs.GetString(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out binary))
		{
			value = DateTime.FromBinary(binary);
			return true;
		}
		value = DateTime.MinValue;
		return false;
	}

	public static bool SetStringArray(string name, string[] value)
	{
		if (value == null)
		{
			return false;
		}
		PlayerPrefs.SetString(name, JsonSerializer.Serialize(value));
		return true;
	}

	/// <summary>
	/// An empty array when nothing readable is stored under the name.
	/// </summary>
	public static string[] GetStringArray(string name)
	{
		if (!PlayerPrefs.HasKey(name))
		{
			return new string[0];
		}
		try
		{
			string[] value = JsonSerializer.Deserialize<string[]>(PlayerPrefs.GetString(name));
			return value ?? new string[0];
		}
		catch (JsonException)
		{
			return new string[0];
		}
	}
}
