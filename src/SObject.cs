using System;
using System.Collections.Generic;

/// <summary>
/// A keyed bag of values handed to screens and overlays. Adding a key again replaces its value.
/// A typed lookup only finds a value of that type; Get of a missing key gives the default.
/// </summary>
public class SObject
{
	private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

	public int Count
	{
		get { return _values.Count; }
	}

	public void Add<T>(string key, T value)
	{
		_values[key] = value;
	}

	public T Get<T>(string key)
	{
		object value;
		if (key != null && _values.TryGetValue(key, out value) && value is T)
		{
			return (T)value;
		}
		return default(T);
	}

	/// <summary>
	/// True when the key holds a non-null value of type T.
	/// </summary>
	public bool HasKey<T>(string key)
	{
		object value;
		return key != null && _values.TryGetValue(key, out value) && value is T;
	}

	public bool Remove(string key)
	{
		return _values.Remove(key);
	}

	/// <summary>
	/// True when both hold the same plain values (numbers, strings, flags and enums) under the
	/// same keys. Callbacks and other objects are not compared.
	/// </summary>
	public bool MainValuesEqual(SObject other)
	{
		if (other == null)
		{
			return false;
		}
		if (ReferenceEquals(this, other))
		{
			return true;
		}

		Dictionary<string, object> mine = MainValues();
		Dictionary<string, object> theirs = other.MainValues();
		if (mine.Count != theirs.Count)
		{
			return false;
		}

		foreach (KeyValuePair<string, object> pair in mine)
		{
			object value;
			if (!theirs.TryGetValue(pair.Key, out value) || !Equals(pair.Value, value))
			{
				return false;
			}
		}
		return true;
	}

	private Dictionary<string, object> MainValues()
	{
		Dictionary<string, object> values = new Dictionary<string, object>();
		foreach (KeyValuePair<string, object> pair in _values)
		{
			object value = pair.Value;
			if (value is string || (value != null && (value.GetType().IsPrimitive || value.GetType().IsEnum)))
			{
				values.Add(pair.Key, value);
			}
		}
		return values;
	}

	public void AddInt(string key, int value) { Add<int>(key, value); }
	public int GetInt(string key) { return Get<int>(key); }
	public bool HasKeyInt(string key) { return HasKey<int>(key); }

	public void AddFloat(string key, float value) { Add<float>(key, value); }
	public float GetFloat(string key) { return Get<float>(key); }
	public bool HasKeyFloat(string key) { return HasKey<float>(key); }

	public void AddBool(string key, bool value) { Add<bool>(key, value); }
	public bool GetBool(string key) { return Get<bool>(key); }
	public bool HasKeyBool(string key) { return HasKey<bool>(key); }

	public void AddString(string key, string value) { Add<string>(key, value); }
	public string GetString(string key) { return Get<string>(key); }
	public bool HasKeyString(string key) { return HasKey<string>(key); }

	public void AddAction(string key, Action value) { Add<Action>(key, value); }
	public Action GetAction(string key) { return Get<Action>(key); }
}
