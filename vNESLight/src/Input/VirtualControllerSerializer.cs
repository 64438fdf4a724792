namespace vNESLight.Input
{
    /// <summary>
    /// Reads and writes controller layouts (VirtualControllerData) in isolated storage under
    /// VirtualControllerData.ControllerDataPath. The game page only creates one and calls nothing on
    /// it (the layouts come from VirtualControllerDataCache), so it has no members yet.
    /// </summary>
    public class VirtualControllerSerializer
    {
    }
}
