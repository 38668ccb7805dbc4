/*
 * Serializable asset holding level pages and a level path.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable]
public class LevelListObject : ScriptableObject
{
	public List<LevelListPage> LevelNames;
	public string LevelPath = string.Empty;
}
