// Stand-in for the inspector-button editor attribute: in the editor it draws a button that calls
// the named method. There is no inspector here, so it only holds the name.
using System;
using UnityEngine;

[AttributeUsage(AttributeTargets.Field)]
public class InspectorButtonAttribute : PropertyAttribute
{
    public readonly string MethodName;

    public InspectorButtonAttribute(string methodName)
    {
        MethodName = methodName;
    }
}
