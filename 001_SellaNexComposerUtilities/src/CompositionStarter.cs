/*
 * Wraps a MEF CompositionContainer that is built from the given catalogs, passed in directly, or
 * taken from the shared Mef.Container. Compose tells every exported IComposable that composition
 * is done. Dispose disposes the container and clears the field, so Compose must come before
 * Dispose.
 */
using System;
using System.ComponentModel.Composition.Hosting;

namespace SellaNex.Composer.Utilities
{
    public class CompositionStarter
    {
        private CompositionContainer _container;

        public CompositionStarter(params System.ComponentModel.Composition.Primitives.ComposablePartCatalog[] catalogs)
        {
            var aggregate = new AggregateCatalog(catalogs);
            _container = new CompositionContainer(aggregate);
        }

        public CompositionStarter(CompositionContainer container)
        {
            if (container == null)
                throw new ArgumentNullException("container");

            _container = container;
        }

        public CompositionStarter()
        {
            // This shares the static Mef container, so Dispose on this instance disposes that
            // shared container too.
            _container = Mef.Container;
        }

        public void Compose()
        {
            // Composed is called once for each IComposable export, on every call to Compose.
            var composables = _container.GetExportedValues<IComposable>();
            foreach (var composable in composables)
                composable.Composed();
        }

        public void Dispose()
        {
            if (_container == null)
                throw new InvalidOperationException("Stop can only be called once");

            _container.Dispose();
            _container = null;
        }
    }
}
