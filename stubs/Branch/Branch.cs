// Stand-in for the Branch deep-link SDK (Branch, BranchUniversalObject, BranchLinkProperties): a link is
// made from the object's data (its metadata travel in the link's query), and a link opened by the host
// hands that data back to the callback given to initSession. Shares are recorded, and printed as the
// share sheet would show them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

/// <summary>
/// Builds links locally from a universal object's data, records each link made or shared, and hands
/// an opened link's data to the session callback, holding the link until initSession runs.
/// </summary>
public delegate void BranchCallbackWithBranchUniversalObject(BranchUniversalObject universalObject, BranchLinkProperties linkProperties, string error);
public delegate void BranchCallbackWithUrl(string url, string error);
public delegate void BranchCallbackWithParams(Dictionary<string, object> parameters, string error);

public class BranchUniversalObject
{
    public string canonicalIdentifier = "";
    public string title = "";
    public string contentDescription = "";
    public string imageUrl = "";
    public Dictionary<string, string> metadata = new Dictionary<string, string>();

    public string ToJsonString()
    {
        return "{" + Branch.JsonPair("$canonical_identifier", canonicalIdentifier) + ","
            + Branch.JsonPair("$og_title", title) + ","
            + Branch.JsonPair("$og_description", contentDescription) + ","
            + Branch.JsonPair("$og_image_url", imageUrl) + ","
            + "\"metadata\":{" + string.Join(",", metadata.Select(p => Branch.JsonPair(p.Key, p.Value))) + "}}";
    }
}

public class BranchLinkProperties
{
    public string feature = "";
    public string alias = "";
    public string channel = "";
    public string stage = "";

    public string ToJsonString()
    {
        return "{" + Branch.JsonPair("~feature", feature) + "," + Branch.JsonPair("~channel", channel) + ","
            + Branch.JsonPair("~stage", stage) + "," + Branch.JsonPair("~alias", alias) + "}";
    }
}

public static class Branch
{
    public const string LINK_BASE = "https://link.example/l";

    /// <summary>Links made with getShortURL, in order.</summary>
    public static readonly List<string> CreatedLinks = new List<string>();
    /// <summary>Links handed to the share sheet, with the message, in order.</summary>
    public static readonly List<KeyValuePair<string, string>> SharedLinks = new List<KeyValuePair<string, string>>();

    private static BranchCallbackWithBranchUniversalObject _sessionCallback;
    private static string _pendingLink;

    /// <summary>
    /// Starts the session. A link the app was opened with (OpenLink before this) is handed over now.
    /// </summary>
    public static void initSession(BranchCallbackWithBranchUniversalObject callback)
    {
        _sessionCallback = callback;
        string link = _pendingLink;
        _pendingLink = null;
        if (link != null)
        {
            Deliver(link);
        }
    }

    public static void getShortURL(BranchUniversalObject universalObject, BranchLinkProperties linkProperties, BranchCallbackWithUrl callback)
    {
        // The link is built locally and returned at once, where Branch asks its servers for a
        // short link.
        string url = MakeLink(universalObject, linkProperties);
        CreatedLinks.Add(url);
        if (callback != null)
        {
            callback(url, null);
        }
    }

    public static void shareLink(BranchUniversalObject universalObject, BranchLinkProperties linkProperties, string message, BranchCallbackWithParams callback)
    {
        // Only records and logs the share and calls back at once, whereas Branch opens the
        // platform's share sheet.
        string url = MakeLink(universalObject, linkProperties);
        SharedLinks.Add(new KeyValuePair<string, string>(url, message));
        Debug.Log("SHARE: " + url + " \"" + message + "\"");
        if (callback != null)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["sharedLink"] = url;
            parameters["sharedChannel"] = "stand-in";
            callback(parameters, null);
        }
    }

    /// <summary>
    /// The host opens the app with a link: its data reach the session's callback, at once when the
    /// session has started, else when it starts.
    /// </summary>
    public static void OpenLink(string url)
    {
        if (_sessionCallback == null)
        {
            _pendingLink = url;
            return;
        }
        Deliver(url);
    }

    public static void Reset()
    {
        CreatedLinks.Clear();
        SharedLinks.Clear();
        _sessionCallback = null;
        _pendingLink = null;
    }

    private static void Deliver(string url)
    {
        BranchUniversalObject universalObject = new BranchUniversalObject();
        BranchLinkProperties linkProperties = new BranchLinkProperties();
        if (!url.StartsWith(LINK_BASE + "?", StringComparison.Ordinal))
        {
            _sessionCallback(universalObject, linkProperties, "Not a link of this app: " + url);
            return;
        }
        foreach (string pair in url.Substring(LINK_BASE.Length + 1).Split('&'))
        {
            int eq = pair.IndexOf('=');
            if (eq <= 0)
            {
                continue;
            }
            string key = Uri.UnescapeDataString(pair.Substring(0, eq));
            string value = Uri.UnescapeDataString(pair.Substring(eq + 1));
            switch (key)
            {
                case "$canonical_identifier": universalObject.canonicalIdentifier = value; break;
                case "$og_title": universalObject.title = value; break;
                case "$og_description": universalObject.contentDescription = value; break;
                case "$og_image_url": universalObject.imageUrl = value; break;
                case "~feature": linkProperties.feature = value; break;
                case "~channel": linkProperties.channel = value; break;
                default: universalObject.metadata[key] = value; break;
            }
        }
        _sessionCallback(universalObject, linkProperties, null);
    }

    private static string MakeLink(BranchUniversalObject universalObject, BranchLinkProperties linkProperties)
    {
        List<KeyValuePair<string, string>> query = new List<KeyValuePair<string, string>>();
        // Only metadata, the canonical identifier and the feature reach the link, so a delivered
        // object lacks the title, description, image, channel and stage, unlike Branch, whose link
        // data keep them.
        query.AddRange(universalObject.metadata);
        query.Add(new KeyValuePair<string, string>("$canonical_identifier", universalObject.canonicalIdentifier));
        query.Add(new KeyValuePair<string, string>("~feature", linkProperties.feature));
        StringBuilder url = new StringBuilder(LINK_BASE).Append('?');
        url.Append(string.Join("&", query.Where(p => !string.IsNullOrEmpty(p.Value))
            .Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value))));
        return url.ToString();
    }

    internal static string JsonPair(string key, string value)
    {
        return "\"" + Escape(key) + "\":\"" + Escape(value ?? "") + "\"";
    }

    private static string Escape(string text)
    {
        return text.Replace("\\", "\\\\").Replace("\"", "\\\"");
    }
}
