/*
 * Pairs an overlay type name with its SObject data for OverlayManager; the second constructor
 * fills a generic popup's data.
 */
using System;
using DG.Tweening;
using LandeTor;
using UnityEngine;

public class OverlayInfo
{
    public SObject Data { get; private set; }
    public string OverlayType { get; private set; }
    
    public OverlayInfo(string overlayType, SObject _data = null)
    {
        OverlayType = overlayType;
        Data = _data;
    }
    
    /// <summary>
    /// Fills KamiPopupGeneric's keys, and the callback is stored even when null.
    /// </summary>
    public OverlayInfo(string title, string body, string[] buttons, Action<int> callback = null)
    {
        OverlayType = "KamiPopupGeneric";

        Data = new SObject();
        Data.AddString("title", title);
        Data.AddString("body", body);
        Data.Add("buttons", buttons);
        Data.Add("callback", callback);
    }
}
