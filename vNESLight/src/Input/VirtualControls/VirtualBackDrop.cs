namespace vNESLight.Input.VirtualControls
{
    /// <summary>
    /// A decoration drawn behind the controls; no built-in layout has any.
    /// </summary>
    public class VirtualBackDrop
    {
    }
}
