// Stand-in for the inspector-button editor attribute: in the editor it draws a button that calls
// the named method. There is no inspector here, so it only marks the field.
using System;
using UnityEngine;

[AttributeUsage(AttributeTargets.Field)]
public class InspectorButtonAttribute : PropertyAttribute
{
    public InspectorButtonAttribute(string methodName)
    {
    }
}
