/*
 * Tests the path properties of PlayerRuntimeStatusService. A path that is set comes back with a
 * trailing slash, and setting the local path raises RuntimeLocalPathChanged with the new value.
 * The absolute getters resolve the data path under the local path unless it is already absolute,
 * and setting null clears the local path.
 */
using System.Collections.Generic;
using System.IO;
using SellaNex.Events;
using SellaNex.Presentation.Common.Services;
using Xunit;

namespace Program.Tests
{
    public class PlayerRuntimeStatusServiceTests
    {
        [Fact]
        public void GivenPaths_AreAnsweredAbsolute_TheDataPathUnderTheLocalOne()
        {
            string local = Path.Combine(Path.GetTempPath(), "Player");
            var service = new PlayerRuntimeStatusService();
            var changes = new List<string>();
            service.RuntimeLocalPathChanged += (s, e) => changes.Add(e.Param);

            service.RuntimeLocalPath = local;
            // A relative data path is stored as given plus a slash; only
            // GetAbsoluteRuntimeDataPath combines it with the local path.
            service.RuntimeDataPath = "Data";

            Assert.Equal(local + "/", service.RuntimeLocalPath);
            Assert.Equal("Data/", service.RuntimeDataPath);
            // The event fired once, for the local path only, carrying the value with the slash
            // appended.
            Assert.Equal(new[] { local + "/" }, changes);
            Assert.Equal(Path.GetFullPath(local + "/"), service.GetAbsoluteRuntimeLocalPath());
            Assert.Equal(Path.GetFullPath(Path.Combine(local + "/", "Data/")), service.GetAbsoluteRuntimeDataPath());
        }

        [Fact]
        public void LocalPath_CanBeClearedWithNull()
        {
            var service = new PlayerRuntimeStatusService { RuntimeLocalPath = Path.GetTempPath() };

            service.RuntimeLocalPath = null;

            Assert.Null(service.RuntimeLocalPath);
        }

        [Fact]
        public void AbsoluteDataPath_IsAnsweredAsGiven()
        {
            string data = Path.Combine(Path.GetTempPath(), "Shared", "Data") + "/";
            // The data path is already absolute and ends in '/', so the getter returns it as given
            // instead of placing it under the local path.
            var service = new PlayerRuntimeStatusService { RuntimeLocalPath = Path.GetTempPath(), RuntimeDataPath = data };

            Assert.Equal(data, service.GetAbsoluteRuntimeDataPath());
        }
    }
}
