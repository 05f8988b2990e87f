using System.Collections.Generic;
using SellaNex.Events;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Interfaces
{
    /// <summary>
    /// A resource model provides localized access to a resource, which value is a language dependable string.
    /// </summary>
    /// <remarks>
    /// We encourage users to use the RuntimeData instead of the GetValue method to acces resource.
    /// The GetValue method should only be used in very special cases, when the RuntimeData property cannot 
    /// provide the information about another resource than the current language resource.
    /// </remarks>
    public interface IIFWResourceModel : IIFWReferencable, IIFWDisposable, IIFWServicesClient
    {
        /// <summary>
        /// Gets or sets the key of this resource.
        /// </summary>
        string Key { get; set; }

        /// <summary>
        /// Gets or sets the Type of this resource, eg. VideoFile, ImageFile, TextString... 
        /// </summary>
        /// <remarks>
        /// This property should be represented by an enum, but this is not for now as it would add unnecessary dependancies for 
        /// design-time classes.
        /// </remarks>
        string Type { get; set; }

        /// <summary>
        /// Gets the set of defined language values.
        /// </summary>
        ICollection<string> Languages { get; }

        /// <summary>
        /// Adds a new language value to this resource model.
        /// </summary>
        /// <param name="strLanguage">New language to add.</param>
        /// <param name="languageValue">Text value associated to the language.</param>
        void AddLanguageValue(string strLanguage, object languageValue);

        /// <summary>
        /// Remove a new language value to this resource model.
        /// </summary>
        /// <param name="strLanguage">Language to remove.</param>
        /// <param name="languageValue">Text value associated to the language.</param>
        void RemoveLanguageValue(string strLanguage, object languageValue);

        /// <summary>
        /// Removes the language value currently associated to the provided language.
        /// </summary>
        /// <param name="strLanguage">Language to remove.</param>
        void RemoveLanguage(string strLanguage);

        /// <summary>
        /// Gets the value for a specified language or a defaut one.
        /// </summary>
        /// <param name="strLanguage">Requested language.</param>
        /// <returns>Language specific value.</returns>
        object GetValue(string strLanguage);

        /// <summary>
        /// Sets the language of this resource model.
        /// </summary>
        /// <param name="language">The language to use.</param>
        void SetLanguage(string language);

        /// <summary>
        /// Sets the value this resource model uses as its default.
        /// </summary>
        void SetDefaultValue(object value);

        /// <summary>
        /// Gets up to date data depending on selected language (eg. : string)
        /// </summary>
        object RuntimeData { get; }

        /// <summary>
        /// Whenever the string associated with the resource model is dependant from the runtime context, this event is raised. It is not based on the image changed event.
        /// </summary>
        event IFWTreeEventHandler<IFWRuntimeDataChangedEventArgs> RuntimeDataChanged;
    }
}
