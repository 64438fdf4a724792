// Stand-in for the analytics session (LocalyticsSession, global namespace as the app calls it):
// events are written to the debug output; nothing is kept or uploaded (no network).
using System.Collections.Generic;

public partial class LocalyticsSession
{
    public LocalyticsSession(string appKey) { }

    public void open() { }

    /// <summary>Would send the tagged events; here it does nothing.</summary>
    public void upload() { }

    public void tagEvent(string eventName, IDictionary<string, string> attributes = null)
    {
        System.Diagnostics.Debug.WriteLine("[analytics] " + eventName);
    }
}
