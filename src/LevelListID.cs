/*
 * Identifies a level list by its LevelType plus optional SObject data, and provides a comparer so
 * these IDs can act as keys by value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Parse;

public class LevelListID
{
	public LevelType Type;
	public SObject Data = null;
	public LevelListID(LevelType _type)
	{
		Type = _type;
		Data = null;
	}
	public LevelListID(LevelType _type, SObject _data)
	{
		Type = _type;
		Data = _data;
	}
}

public class LevelListIDComparer : IEqualityComparer<LevelListID>
{

	public LevelListIDComparer()
	{
	}
	public bool Equals(LevelListID x, LevelListID y)
	{

		// Data is compared through MainValuesEqual only when both sides have it.
		if (x.Type != y.Type)
			return false;

		if (x.Data == null && y.Data == null)
			return true;

		if (x.Data == null && y.Data != null)
			return false;

		if (x.Data != null && y.Data == null)
			return false;

		if (!x.Data.MainValuesEqual(y.Data))
			return false;

		return true;
	}

	/// <summary>
	/// A constant hash stays consistent with Equals whatever MainValuesEqual compares; lookups then
	/// rely on Equals alone.
	/// </summary>
	public int GetHashCode(LevelListID obj)
	{
		return 0;
	}

}
