/*
 * Checks that IsPathIncluded matches whole folder names. A sibling folder whose name only begins
 * with the root's name is excluded, with or without a trailing separator.
 */
using SellaNex.IO;
using Xunit;

namespace Program.Tests
{
    public class FileHelperTests
    {
        [Fact]
        public void IsPathIncluded_RefusesSiblingFolderSharingTheRootName()
        {
            Assert.True(IFWFileHelper.IsPathIncluded("/tmp/project/Resources", "/tmp/project/Resources/image.png"));
            Assert.False(IFWFileHelper.IsPathIncluded("/tmp/project/Resources", "/tmp/project/ResourcesOld/image.png"));
            Assert.False(IFWFileHelper.IsPathIncluded("/tmp/project/Resources/", "/tmp/project/ResourcesOld/image.png"));
        }
    }
}
