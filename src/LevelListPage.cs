/*
 * Serializable name and item count for one page of a level list.
 */
using UnityEngine;

[System.Serializable]
public struct LevelListPage
{
    public string PageName;
    public int Count;
}
