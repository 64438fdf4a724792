/*
 * Holds the result of checking one ROM file, pairing its name with a status and exposing that
 * status as text and as flags for bindings.
 */
namespace vneslightmangopublic1.DB
{
    public class ROMState
    {
        public ROMState() 
        {
            // A new state starts as Unknown until a check assigns a real status.
            Status = ROMStateStatus.Unknown;
        }

        public ROMState(string name, ROMStateStatus status)
        {
            Name = name;
            Status = status;
        }

        public string Name { get; set; }

        public ROMStateStatus Status { get; set; }

        public string StatusString
        {
            get
            {
                switch (Status)
                {
                    case ROMStateStatus.OK:
                        return "OK";
                    case ROMStateStatus.InvalidHeader:
                        return "Invalid file";
                    case ROMStateStatus.Duplicate:
                        return "Duplicate file";
                    case ROMStateStatus.Unknown:
                    // Unknown shares the default branch, so any status value not listed also reads
                    // as an unknown error.
                    default:
                        return "Unknown error";
                }
            }
        }

        public bool IsOk { get { return Status == ROMStateStatus.OK; } }
        public bool IsInvalid { get { return Status == ROMStateStatus.InvalidHeader; } }
        public bool IsDuplicate { get { return Status == ROMStateStatus.Duplicate; } }
        public bool IsUnknown { get { return Status == ROMStateStatus.Unknown; } }
    }
}
