/*
 * Describes one selectable stroke by pairing a preview image URI with an IFWStrokeInfo. A static
 * collection is filled once by the static constructor with four preset entries.
 */
namespace SellaNex.Composer.Controls
{
    #region Using Directives
    using System;
    using System.Collections.ObjectModel;
    using SellaNex.Common;
    using SellaNex.MVVM.ViewModel;
    #endregion

    public class ComboStrokeDefinition : IFWViewModel
    {
        #region Static Properties
        /// <summary>
        /// A public static field, so every user shares this single collection and sees any changes
        /// made to it.
        /// </summary>
        public static ObservableCollection<ComboStrokeDefinition> AvailableStrokes = new ObservableCollection<ComboStrokeDefinition>();
        #endregion

        #region Properties
        public Uri StrokeImage { get; set; }
        public IFWStrokeInfo StrokeInfo { get; set; }        
        #endregion

        #region Class Constructors
        /// <summary>
        /// The static constructor runs once, before the type is first used. Any read of
        /// AvailableStrokes therefore already finds the four presets.
        /// </summary>
        static ComboStrokeDefinition()
        {
            ComboStrokeDefinition pt1 = new ComboStrokeDefinition() { StrokeImage = new Uri("pack://application:,,,/PropertyInspector.Plugin.Composer;Component/Resources/Icons/t_1.png"), StrokeInfo = new IFWStrokeInfo(5, 5, 1, "pack://application:,,,/IFWControls;Component/Resources/Bitmaps/Annotations/pt1.png", false) };
            ComboStrokeDefinition pt2 = new ComboStrokeDefinition() { StrokeImage = new Uri("pack://application:,,,/PropertyInspector.Plugin.Composer;Component/Resources/Icons/t_2.png"), StrokeInfo = new IFWStrokeInfo(12, 12, 0.7, "pack://application:,,,/IFWControls;Component/Resources/Bitmaps/Annotations/pt2.png", true) };
            ComboStrokeDefinition pt3 = new ComboStrokeDefinition() { StrokeImage = new Uri("pack://application:,,,/PropertyInspector.Plugin.Composer;Component/Resources/Icons/t_3.png"), StrokeInfo = new IFWStrokeInfo(20, 20, 0.7, "pack://application:,,,/IFWControls;Component/Resources/Bitmaps/Annotations/pt3.png", true) };
            ComboStrokeDefinition pt4 = new ComboStrokeDefinition() { StrokeImage = new Uri("pack://application:,,,/PropertyInspector.Plugin.Composer;Component/Resources/Icons/t_4.png"), StrokeInfo = new IFWStrokeInfo(30, 30, 0.7, "pack://application:,,,/IFWControls;Component/Resources/Bitmaps/Annotations/pt4.png", true) };

            // The order of these Add calls sets the order in which the entries appear in the
            // collection.
            AvailableStrokes.Add(pt1);
            AvailableStrokes.Add(pt2);
            AvailableStrokes.Add(pt3);
            AvailableStrokes.Add(pt4);
        }

        /// <summary>
        /// Parameterless constructor used by the object initializers above.
        /// </summary>
        public ComboStrokeDefinition()
        {

        }

        #endregion
    }
}
