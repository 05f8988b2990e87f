/*
 * Checks that the plug-in service finds exported types through composition attributes. It gives
 * fresh instances on each call and can filter them by type. It also loads an assembly by path
 * under a numeric id until that id is unloaded.
 */
using System.ComponentModel.Composition;
using System.Linq;
using SellaNex.Extensibility.PlugIns;
using SellaNex.ServicesLocator;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// An empty contract with two exports below, so the service should find exactly two types.
    /// </summary>
    public interface ITestPlugIn { }

    [Export(typeof(ITestPlugIn))]
    public class FirstTestPlugIn : ITestPlugIn { }

    [Export(typeof(ITestPlugIn))]
    public class SecondTestPlugIn : ITestPlugIn { }

    public class PlugInsServiceTests
    {
        [Fact]
        public void GetInstances_GivesOneNewInstancePerExportedType()
        {
            // The service catalogs the assembly that creates it, here this test assembly.
            var service = new IFWPlugInsService(new IFWServicesLocator());

            var first = service.GetInstances<ITestPlugIn>().ToList();
            var second = service.GetInstances<ITestPlugIn>().ToList();

            // Names are sorted before comparing, so the order in which the service returns the
            // exports does not matter.
            Assert.Equal(new[] { "FirstTestPlugIn", "SecondTestPlugIn" }, first.Select(p => p.GetType().Name).OrderBy(n => n));
            // A second call builds new objects: the instance of the same type from the second list
            // is a different object.
            Assert.NotSame(first[0], second.First(p => p.GetType() == first[0].GetType()));
            // The predicate receives each exported type, so only SecondTestPlugIn gets through.
            Assert.Equal(new[] { typeof(SecondTestPlugIn) },
                service.GetInstances<ITestPlugIn>(t => t == typeof(SecondTestPlugIn)).Select(p => p.GetType()));
        }

        [Fact]
        public void DynamicAssembly_GivesInstancesOfItsExports_UntilUnloaded()
        {
            var service = new IFWPlugInsService(new IFWServicesLocator());
            string path = typeof(FirstTestPlugIn).Assembly.Location;

            int id = service.LoadDynamicAssembly(path);

            // Loading a path already loaded returns the same id instead of a new one.
            Assert.Equal(id, service.LoadDynamicAssembly(path));
            Assert.Equal(2, service.GetDynamicAssemblyInstances<ITestPlugIn>(id).Count());
            // A path with no file gives -1 instead of an exception.
            Assert.Equal(-1, service.LoadDynamicAssembly(path + ".missing"));
            Assert.True(service.UnloadDynamicAssembly(id));
            // Once the assembly is unloaded, the id gives null, not an empty sequence.
            Assert.Null(service.GetDynamicAssemblyInstances<ITestPlugIn>(id));
        }
    }
}
