/*
 * Disposable service that loads experience styles from a directory, for which a default is
 * offered, or from a presentation, then serves them: all styles, one by name or by resource, the
 * default style, and the current style of a visual.
 */
using System;
using System.Collections.Generic;
using SellaNex.Presentation.Model.Resources;
using SellaNex.Presentation.Model.Style;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Presentation.Model.Services
{
    public interface IExperienceStylesService : IIFWService, IIFWServicesClient, IDisposable
    {
        string GetDefaultStylesDirectory();

        void LoadStyles(string directoryPath);

        void LoadStyles(PresentationModel presentation);

        List<ExperienceStyleModel> GetStyles();

        ExperienceStyleModel GetStyle(string styleName);

        ExperienceStyleModel GetStyle(ResourceModel resourceModel);

        ExperienceStyleModel GetDefaultStyle();

        ExperienceStyleModel GetCurrentStyle(VisualModel refModel);

        /// <summary>
        /// Stylable-property queries return every property, those of a single StylablePropertyType
        /// or of a list of types, or the icon properties.
        /// </summary>
        List<StylableProperty> GetStylableProperties();

        List<StylableProperty> GetStylablePropertiesForType(StylablePropertyType type);

        List<StylableProperty> GetStylablePropertiesForTypes(List<StylablePropertyType> types);

        List<StylableProperty> GetStylableIconProperties();

        /// <summary>
        /// Builds a new style from a base ResourceModel.
        /// </summary>
        ExperienceStyleModel CreateStyle(ResourceModel baseModel);
    }
}
