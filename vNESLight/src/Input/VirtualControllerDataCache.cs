using vNESLight.Input.VirtualControls;

namespace vNESLight.Input
{
    /// <summary>
    /// Holds the landscape and portrait layouts the game page uses: the free layouts while the app
    /// is a trial, the paid ones otherwise. A layout is built on first request and then handed out
    /// again (changes a caller makes to it stay) until Reset, or until it is asked for with the
    /// other trial state.
    /// </summary>
    public static class VirtualControllerDataCache
    {
        private static VirtualControllerData _landscape;
        private static bool _landscapeIsTrial;
        private static VirtualControllerData _portrait;
        private static bool _portraitIsTrial;

        public static VirtualControllerData GetLandscapeController(bool isTrial)
        {
            if (_landscape == null || _landscapeIsTrial != isTrial)
            {
                _landscape = isTrial
                    ? VirtualControllerData.CreateFreeLandscapeData()
                    : VirtualControllerData.CreatePaidLandscapeData();
                _landscapeIsTrial = isTrial;
            }
            return _landscape;
        }

        public static VirtualControllerData GetPortraitController(bool isTrial)
        {
            if (_portrait == null || _portraitIsTrial != isTrial)
            {
                _portrait = isTrial
                    ? VirtualControllerData.CreateFreePortraitData()
                    : VirtualControllerData.CreatePaidPortraitData();
                _portraitIsTrial = isTrial;
            }
            return _portrait;
        }

        /// <summary>Drops both layouts; the next request builds them afresh.</summary>
        public static void Reset()
        {
            _landscape = null;
            _portrait = null;
        }
    }
}
