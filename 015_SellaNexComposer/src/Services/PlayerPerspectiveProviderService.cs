/*
 * Holds the player perspective provider for the composer and lets callers pick one by name at run
 * time. ConfigurePlayerPerspectiveProvider loads a provider assembly from the application base
 * directory, creates the matching type with the services locator, and assigns it through the
 * PlayerPerspectiveProvider setter. That setter runs validation, the change hook, the
 * property-changed notification and the typed change event, in that order. The services locator
 * handed to the constructor is also handed on to each provider it creates. A small plugin-library
 * class for presentation loaders sits alongside.
 */
using SellaNex.Composer.Common.Perspective;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;
using System;
using System.Linq;
using System.Reflection;

namespace SellaNex.Composer.Services
{
    public class PlayerPerspectiveProviderService : IFWViewModel, IPlayerPerspectiveProviderService
    {
        /// <summary>
        /// Backing field for PlayerPerspectiveProvider; the property setter is the only shown code
        /// that writes it.
        /// </summary>
        protected AbstractPlayerPerspectiveProviderVM m_refPlayerPerspectiveProvider;

        public event IFWPropertyChangedEventHandler<AbstractPlayerPerspectiveProviderVM> PlayerPerspectiveProviderChanged;
        public AbstractPlayerPerspectiveProviderVM PlayerPerspectiveProvider
        {
            get
            {
                return m_refPlayerPerspectiveProvider;
            }
            set
            {
                AbstractPlayerPerspectiveProviderVM refOldValue = m_refPlayerPerspectiveProvider;

                // Nothing is stored or raised when validation fails, so with the default rule,
                // assigning the same instance again is silently ignored.
                if (ValidatePlayerPerspectiveProviderChange(refOldValue, value))
                {
                    // The field is written before the hook and both notifications, so any handler
                    // reading the property already sees the new value.
                    m_refPlayerPerspectiveProvider = value;
                    HandlePlayerPerspectiveProviderChanged(refOldValue, m_refPlayerPerspectiveProvider);
                    NotifyPropertyChanged("PlayerPerspectiveProvider");
                    RaisePlayerPerspectiveProviderChanged(refOldValue, m_refPlayerPerspectiveProvider);
                }
            }
        }
        protected void RaisePlayerPerspectiveProviderChanged(AbstractPlayerPerspectiveProviderVM refOldValue, AbstractPlayerPerspectiveProviderVM refNewValue)
        {
            if (PlayerPerspectiveProviderChanged != null)
            {
                PlayerPerspectiveProviderChanged(this, new IFWPropertyChangedEventArgs<AbstractPlayerPerspectiveProviderVM>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Default rule accepts a change only when the reference differs; assigning null over a
        /// provider passes, null over null does not.
        /// </summary>
        protected virtual bool ValidatePlayerPerspectiveProviderChange(AbstractPlayerPerspectiveProviderVM refOldValue, AbstractPlayerPerspectiveProviderVM refRequestedValue)
        {
            return !ReferenceEquals(refOldValue, refRequestedValue);
        }
        /// <summary>
        /// Empty hook for subclasses; it runs after the field is updated but before any listener is
        /// notified.
        /// </summary>
        protected virtual void HandlePlayerPerspectiveProviderChanged(AbstractPlayerPerspectiveProviderVM refOldValue, AbstractPlayerPerspectiveProviderVM refNewValue)
        {
        }


        public PlayerPerspectiveProviderService(IIFWServicesLocator refServicesLocator) :
            base()
        {
            ServicesLocator = refServicesLocator;
        }

        /// <summary>
        /// The name is compared after ToUpper, so "html" and "Html" both select the HTML branch;
        /// any other name throws instead of returning false.
        /// </summary>
        public bool ConfigurePlayerPerspectiveProvider(string strProviderName)
        {
            string strCurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            if (strProviderName.ToUpper() == "DOTNET")
            {
                Assembly refListPerspectiveProvidersAssembly = Assembly.LoadFrom(strCurrentDirectory +
                                                                "\\SellaNex.Composer.DotNet.dll");

                // The type is found by simple name only, ignoring namespace, and the first match
                // is used.
                Type type = refListPerspectiveProvidersAssembly.GetTypes().Where(item =>
                                                                    (item.Name == "DotNetPlayerPerspectiveProviderVM")).FirstOrDefault();

                // The located type needs a constructor taking the services locator; the "as" cast
                // gives null if the instance is not an AbstractPlayerPerspectiveProviderVM.
                PlayerPerspectiveProvider = Activator.CreateInstance(type, new object[] { ServicesLocator }) as AbstractPlayerPerspectiveProviderVM;

            }
            else if (strProviderName.ToUpper() == "HTML")
            {

                Assembly refListPerspectiveProvidersAssembly = Assembly.LoadFrom(strCurrentDirectory +
                                                                "\\SellaNex.Composer.Html5.dll");

                Type type = refListPerspectiveProvidersAssembly.GetTypes().Where(item =>
                                                                    (item.Name == "Html5PlayerPerspectiveProvider")).FirstOrDefault();

                PlayerPerspectiveProvider = Activator.CreateInstance(type, new object[] { ServicesLocator }) as AbstractPlayerPerspectiveProviderVM;

            }
            else
            {
                throw new Exception("Invalid composer perspective !");
            }

            // The result is false when the created object did not cast: the setter then stores
            // null or keeps an existing null.
            if (PlayerPerspectiveProvider != null)
            {
                return true;
            }

            return false;
        }

        public IIFWServicesLocator ServicesLocator { get; set; }        
    }

    /// <summary>
    /// Class "LoadersLibrary" - implements the behavior
    /// of the plugins library that contains the screen
    /// saver loaders plugins.
    /// </summary>
    internal class LoadersLibrary : SellaNex.Extensibility.Libraries.IFWPlugInsLibrary<SellaNex.Presentation.Model.Extensions.IPresentationLoaderPlugin>
    {
        #region Constructors / Destructor
        /// <summary>
        /// The plugin list is refreshed only after the base constructor has received the services
        /// locator.
        /// </summary>
        public LoadersLibrary(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
            // Update the plugins list
            UpdatePlugInsList();
        }
        #endregion
    }
}
