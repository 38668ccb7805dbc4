/*
 * Serializable rank definition: ID, title, message, texture and target value.
 */
using UnityEngine;

[System.Serializable]
public struct RankEntry
{
    public string ID;
    public string RankTitle;
    public string RankMessage;
    public Texture Texture;
    public int Target;
}
