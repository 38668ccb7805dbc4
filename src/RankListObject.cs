using UnityEngine;

/// <summary>
/// Asset holding one page of ranks, loaded from Resources (see RankSaveData). With RemapColor set,
/// the page's stickers are recoloured through ColorMap.
/// </summary>
public class RankListObject : ScriptableObject
{
	public RankEntry[] RankEntries;
	public bool RemapColor;
	public ColorMap ColorMap;
}
