/*
 * Checks that Traverse walks a forest depth-first: each node comes before its children, and one
 * subtree is finished before the next root. The leaves leave Children null, so the test also
 * expects Traverse to accept a null child sequence.
 */
using System.Linq;
using SellaNex.Composer.Utilities;
using Xunit;

namespace Program.Tests
{
    public class LinqExtensionsTests
    {
        class Node
        {
            public string Name;
            public Node[] Children;
        }

        [Fact]
        public void Traverse_YieldsEachItemBeforeItsDescendants()
        {
            var tree = new[]
            {
                new Node { Name = "a", Children = new[] { new Node { Name = "a1", Children = new[] { new Node { Name = "a11" } } }, new Node { Name = "a2" } } },
                new Node { Name = "b" }
            };

            Assert.Equal(new[] { "a", "a1", "a11", "a2", "b" }, tree.Traverse(n => n.Children).Select(n => n.Name));
        }
    }
}
