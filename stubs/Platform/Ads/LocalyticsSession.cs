// Stand-in for the analytics session (LocalyticsSession, global namespace as the app calls it):
// events are kept in memory and written to the debug output; nothing is uploaded (no network).
using System;
using System.Collections.Generic;

public partial class LocalyticsSession
{
    private readonly List<KeyValuePair<string, IDictionary<string, string>>> _events = new List<KeyValuePair<string, IDictionary<string, string>>>();

    public LocalyticsSession(string appKey) { AppKey = appKey; }

    public string AppKey { get; private set; }
    public bool IsOpen { get; private set; }
    public int UploadCount { get; private set; }

    /// <summary>The events tagged so far, with their attributes.</summary>
    public IList<KeyValuePair<string, IDictionary<string, string>>> Events { get { return _events.AsReadOnly(); } }

    public void open() { IsOpen = true; }

    /// <summary>Would send the tagged events; here it only counts the attempts.</summary>
    public void upload() { UploadCount++; }

    public void tagEvent(string eventName, IDictionary<string, string> attributes = null)
    {
        _events.Add(new KeyValuePair<string, IDictionary<string, string>>(eventName, attributes));
        System.Diagnostics.Debug.WriteLine("[analytics] " + eventName);
    }
}
