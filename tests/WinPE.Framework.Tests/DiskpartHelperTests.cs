using System;
using System.Reflection;
using WinPE.Framework.Helpers;
using Xunit;

namespace WinPE.Framework.Tests
{
    public class DiskpartHelperTests
    {
        [Fact]
        public void HelperThatRanNoCommandIsFinalizedWithoutAnError()
        {
            var helper = new DiskpartHelper();
            GC.SuppressFinalize(helper);

            // Called here, since an exception on the finalizer thread is not seen by the test.
            typeof(DiskpartHelper).GetMethod("Finalize", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(helper, null);
        }
    }
}
