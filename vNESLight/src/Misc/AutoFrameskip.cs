using System;

namespace vNESLight.Misc
{
    /// <summary>
    /// Pacing of the game loop when frames are skipped.
    /// </summary>
    public static class AutoFrameskip
    {
        /// <summary>
        /// The time, in TimeSpan ticks (10^7 a second), that one drawn image stands for when
        /// frameskip frames are emulated without drawing before it, at fps frames a second:
        /// (frameskip + 1) / fps seconds. E.g. 2 at 60 gives 500000 ticks (1/20 s).
        /// </summary>
        public static long GetTicksFromFrameskip(int frameskip, int fps)
        {
            return (frameskip + 1) * TimeSpan.TicksPerSecond / fps;
        }
    }
}
