/*
 * Checks that MachineId.Get gives the same value for one salt both from its MACHINE_ID cache and
 * when recomputed after the cache is blanked through reflection. The finally block restores the
 * cached value so later code sees it unchanged.
 */
using System.Reflection;
using Once.UserBase;
using Xunit;

namespace Once.Tests.UserBase;

public class MachineIdTests
{
    [Fact]
    public void MachineId_is_the_same_for_one_salt_when_computed_again()
    {
        var cache = typeof(MachineId).GetField("MACHINE_ID", BindingFlags.NonPublic | BindingFlags.Static)!;
        var saved = (string)cache.GetValue(null)!;
        try
        {
            cache.SetValue(null, "");
            var first = MachineId.Get("salt-a");
            Assert.Equal(first, MachineId.Get("salt-a"));

            cache.SetValue(null, "");
            Assert.Equal(first, MachineId.Get("salt-a"));

            // On Linux the value is "L:" followed by 64 lowercase hex digits.
            if (OperatingSystem.IsLinux())
                Assert.Matches("^L:[0-9a-f]{64}$", first);
        }
        finally
        {
            cache.SetValue(null, saved);
        }
    }
}
