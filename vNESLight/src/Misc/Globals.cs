namespace vNESLight.Misc
{
    /// <summary>
    /// Emulation settings the game page sets before a game starts (and enableSound when the pause
    /// menu's sound toggle changes it); the emulator core reads them.
    /// </summary>
    public static class Globals
    {
        /// <summary>The game page always clears it.</summary>
        public static bool FPSHack;
        public static bool enableSound;
        public static bool palEmulation;
        /// <summary>Frames emulated without drawing before each drawn one.</summary>
        public static int FrameSkipCount;
        /// <summary>Sound sample rate in Hz (22050 on second generation phones, 8000 on first).</summary>
        public static int Bitrate;
    }
}
