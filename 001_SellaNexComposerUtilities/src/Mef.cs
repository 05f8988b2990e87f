/*
 * Holds one process-wide MEF container, built when the Mef type is first used, from a catalog of
 * the executing assembly alone, so exports in other assemblies are not found through it.
 */
using System.ComponentModel.Composition.Hosting;
using System.Reflection;

namespace SellaNex.Composer.Utilities
{
    public static class Mef
    {
        static Mef()
        {
            var catalogs = new AggregateCatalog();
            catalogs.Catalogs.Add(new AssemblyCatalog(Assembly.GetExecutingAssembly()));
            _container = new CompositionContainer(catalogs);
        }
        private static readonly CompositionContainer _container;
        public static CompositionContainer Container
        {
            get { return _container; }
        }
    }
}
