/*
 * Owns the embedded JavaScript engine and keeps two shared instances, one for design mode and one
 * for runtime, chosen through IIFWRuntimeService. InitializeContext publishes four .NET objects as
 * script globals, and ClearContext removes and disposes them; _needInitialization records which of
 * the two ran last. DisposeContext only clears a shared instance, so a later GetContext revives
 * the same engine with fresh globals. Dispose also stops and releases the engine.
 */
using System;
using SellaNex.Helpers;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.Assets.ExternalAssets.Protocols.JavaScript.Embedded;

namespace SellaNex.Assets.ExternalAssets.Protocols.JavaScript
{
    public class IFWJavaScriptContext : IFWViewModel, IIFWServicesClient
    {
        /// <summary>
        /// Context shared in design mode.
        /// </summary>
        private static IFWJavaScriptContext _editContext;

        /// <summary>
        /// Context shared at runtime.
        /// </summary>
        private static IFWJavaScriptContext _runtimeContext;

        private static object s_contextLock = new object();

        public static IFWJavaScriptContext GetContext(IIFWServicesLocator servicesLocator)
        {
            lock (s_contextLock)
            {
                // Without IIFWRuntimeService in the locator, the runtime instance is chosen.
                bool isInDesignMode = false;
                if (servicesLocator.HasService<IIFWRuntimeService>())
                {
                    isInDesignMode = servicesLocator.Resolve<IIFWRuntimeService>().IsInDesignMode;
                }

                if (isInDesignMode)
                {
                    if (_editContext == null)
                        _editContext = new IFWJavaScriptContext(servicesLocator);
                    else
                    {
                        // A reused instance takes the caller's locator. InitializeContext does
                        // nothing unless DisposeContext cleared the instance, in which case the
                        // globals are rebuilt with this locator.
                        _editContext.ServicesLocator = servicesLocator;
                        _editContext.InitializeContext();
                    }

                    return _editContext;
                }
                else
                {
                    if (_runtimeContext == null)
                        _runtimeContext = new IFWJavaScriptContext(servicesLocator);
                    else
                    {
                        _runtimeContext.ServicesLocator = servicesLocator;
                        _runtimeContext.InitializeContext();
                    }

                    return _runtimeContext;
                }
            }
        }

        public static void DisposeContext(IIFWServicesLocator servicesLocator)
        {
            lock (s_contextLock)
            {
                bool isInDesignMode = false;
                if (servicesLocator.HasService<IIFWRuntimeService>())
                {
                    isInDesignMode = servicesLocator.Resolve<IIFWRuntimeService>().IsInDesignMode;
                }

                if (isInDesignMode)
                {
                    if (_editContext != null)
                    {
                        _editContext.ClearContext();
                    }
                }
                else if (_runtimeContext != null)
                    _runtimeContext.ClearContext();
            }
        }

        public IIFWServicesLocator ServicesLocator { get; set; }

        private Noesis.Javascript.JavascriptContext _context;

        IFWJavaScriptWindow _window;

        IFWJavaScriptConsole _console;

        public IFWJavaScripWrapperInterface WrapperInterface { get; private set; }

        IFWJavaScriptFactory _factory;

        private bool _needInitialization = true;

        public IFWJavaScriptContext(IIFWServicesLocator servicesLocator)
        {
            this.ServicesLocator = servicesLocator;
            _context = new Noesis.Javascript.JavascriptContext();
            InitializeContext();
        }

        public object Run(string script)
        {
            // While the context is cleared, scripts are refused and null is returned after
            // logging. If the log call itself throws, the exception is swallowed and the script
            // runs anyway.
            if (_needInitialization)
            {
                try
                {
                    IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Try to run Javascript in a disposed context.", IFWLogPriority.High);
                    return null;
                }
                catch (Exception) { }
            }

            return _context.Run(script);
        }

        public override void Dispose()
        {
            // Globals are cleared before the engine is stopped and released.
            ClearContext();

            _context.TerminateExecution();
            _context.Dispose();
            base.Dispose();
        }

        protected void InitializeContext()
        {
            if (!_needInitialization)
                return;

            // The flag is cleared before anything else because the Initialize calls below run
            // scripts through Run, which would refuse them while the flag is still set.
            _needInitialization = false;

            _factory = new IFWJavaScriptFactory(ServicesLocator, this);
            _context.SetParameter("telvefen", _factory);


            _window = new IFWJavaScriptWindow(this);
            _context.SetParameter("window", _window);
            _window.Initialize();

            _console = new IFWJavaScriptConsole(ServicesLocator);
            _context.SetParameter("console", _console);

            WrapperInterface = new IFWJavaScripWrapperInterface(ServicesLocator, this);
            // This name must match IFWJavaScripWrapperInterface.INSTANCE_JS_NAME, which every
            // script call built by that class uses.
            _context.SetParameter("telvefenWrapperInterface", WrapperInterface);
            WrapperInterface.Initialize();
        }

        protected void ClearContext()
        {
            if (_needInitialization)
                return;

            // Set first so Run refuses scripts while the globals are torn down, and so a second
            // call returns early.
            _needInitialization = true;

            _context.SetParameter("telvefen", null);
            _context.SetParameter("window", null);
            _context.SetParameter("console", null);
            _context.SetParameter("telvefenWrapperInterface", null);

            // Disposing the wrapper interface drops its event subscribers, so pending promise
            // wrappers get no completion from this context.
            WrapperInterface.Dispose();
            WrapperInterface = null;

            _factory.Dispose();
            _factory = null;

            _window.Dispose();
            _window = null;

            _console.Dispose();
            _console = null;
        }
    }
}
