using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif

public static class ScriptableObjectUtility
{
    public static void CreateAsset<T> (string assetName = "", string assetPath = "") where T : ScriptableObject
    {
    }
}
