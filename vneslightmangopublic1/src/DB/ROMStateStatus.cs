/*
 * Outcome codes for checking a ROM, each with a fixed integer value.
 */
namespace vneslightmangopublic1.DB
{
    public enum ROMStateStatus
    {
        OK = 0,
        InvalidHeader = 1,
        Duplicate = 2,
        Unknown = 3,
    }
}
