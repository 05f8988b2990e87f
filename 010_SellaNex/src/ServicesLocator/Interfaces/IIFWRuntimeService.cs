using System;
using SellaNex.Common;
using SellaNex.Events;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.ServicesLocator.Interfaces
{
    /// <summary>
    /// Represents a service exposing the runtime context of the application.
    /// </summary>
    public interface IIFWRuntimeService : IIFWService, IIFWServicesClient
    {
        /// <summary>
        /// Gets or sets a value indicating whether the application runs in design mode.
        /// </summary>
        bool IsInDesignMode { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the application runs in HTML5 play mode.
        /// </summary>
        bool IsInHTML5PlayMode { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the loading indicator is shown.
        /// </summary>
        bool ShowLoadingIndicator { get; set; }

        /// <summary>
        /// Gets or sets the style of the loading indicator.
        /// </summary>
        string LoadingIndicatorStyle { get; set; }

        /// <summary>
        /// Gets or sets the runtime language.
        /// </summary>
        string RuntimeLanguage { get; set; }

        /// <summary>
        /// Gets or sets the runtime keyboard language.
        /// </summary>
        IFWKeyboardLanguage RuntimeKeyboardLanguage { get; set; }

        /// <summary>
        /// Gets or sets the runtime local path.
        /// </summary>
        string RuntimeLocalPath { get; set; }

        /// <summary>
        /// Gets or sets the runtime file path.
        /// </summary>
        string RuntimeFilePath { get; set; }

        /// <summary>
        /// Gets or sets the runtime data path.
        /// </summary>
        string RuntimeDataPath { get; set; }

        /// <summary>
        /// Raised when the loading indicator style changed.
        /// </summary>
        event IFWPropertyChangedEventHandler<string> LoadingIndicatorStyleChanged;

        /// <summary>
        /// Raised when the runtime language changed.
        /// </summary>
        event EventHandler<IFWGenericEventArgs<string>> RuntimeLanguageChanged;

        /// <summary>
        /// Raised when the runtime keyboard language changed.
        /// </summary>
        event EventHandler<IFWGenericEventArgs<IFWKeyboardLanguage>> RuntimeKeyboardLanguageChanged;

        /// <summary>
        /// Raised when the runtime local path changed.
        /// </summary>
        event EventHandler<IFWGenericEventArgs<string>> RuntimeLocalPathChanged;

        /// <summary>
        /// Raised when the runtime file path changed.
        /// </summary>
        event EventHandler<IFWGenericEventArgs<string>> RuntimeFilePathChanged;

        /// <summary>
        /// Raised when the runtime data path changed.
        /// </summary>
        event EventHandler<IFWGenericEventArgs<string>> RuntimeDataPathChanged;
    }
}
