using PRFDB.Platform;
using Xunit;

namespace PRFDB.Tests
{
    /// <summary>
    /// Tests of Profiler. One class, so the IsAllowedAnyVersion switch is seen by no other test.
    /// </summary>
    public class ProfilerTests
    {
        [Fact]
        public void IsSupported_OnlyRequestedPatchVersion()
        {
            Assert.True(Profiler.IsSupported("1.21.3.1"));
            // A change in the last component alone already makes the version unsupported.
            Assert.False(Profiler.IsSupported("1.21.3.2"));
        }

        [Fact]
        public void IsSupported_AnyVersionWhileAllowed()
        {
            Profiler.IsAllowedAnyVersion = true;
            try
            {
                Assert.True(Profiler.IsSupported("0.1"));
            }
            finally
            {
                // Reset in finally so the static switch is off again for every other test, even
                // when the assert fails.
                Profiler.IsAllowedAnyVersion = false;
            }
        }
    }
}
