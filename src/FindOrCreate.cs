/*
 * Returns an existing component of type T or creates one. It searches either under a parent or
 * across the scene, and makes either a bare GameObject or a Resources prefab, both named after T's
 * class name.
 */
using UnityEngine;

public class FindOrCreate
{
    public static T SingleComponentPrefab<T>(Transform parent) where T : Component
    {
        // GetComponentInChildren also checks the parent itself, and by default skips inactive
        // objects.
        T component = parent.GetComponentInChildren<T>();
        if (component == null)
        {
            // The prefab is looked up by T's class name, so it must sit in a Resources folder
            // under that exact name and carry a T component.
            GameObject obj = (GameObject)GameObject.Instantiate(Resources.Load<GameObject>(typeof(T).Name));
            obj.transform.SetParent(parent);
            component = obj.GetComponent<T>();
        }
        return component;
    }

    public static T SingleComponent<T>(Transform parent) where T : Component
    {
        T component = parent.GetComponentInChildren<T>();
        if (component == null)
        {
            GameObject obj = new GameObject(typeof(T).Name);
            obj.transform.SetParent(parent);
            component = obj.AddComponent<T>();
        }
        return component;
    }

    public static T SingleComponent<T>() where T : Component
    {
        // This overload searches the whole scene and leaves a newly created object at the
        // hierarchy root.
        T component = GameObject.FindObjectOfType<T>();
        if (component == null)
        {
            GameObject obj = new GameObject(typeof(T).Name);
            component = obj.AddComponent<T>();
        }
        return component;
    }
}
