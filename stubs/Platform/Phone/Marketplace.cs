// Stand-in for the phone SDK's licence check (Microsoft.Phone.Marketplace.LicenseInformation):
// the app is not bought here, so IsTrial answers true. Only a test's own call may change that,
// through TrialForTests.
namespace Microsoft.Phone.Marketplace
{
    public sealed partial class LicenseInformation
    {
        /// <summary>What IsTrial answers; true (unpaid) unless a test sets it.</summary>
        public static bool TrialForTests = true;

        public bool IsTrial()
        {
            return TrialForTests;
        }
    }
}
