/*
 * Shows or hides the drawing-tool editors in a properties panel from a composite's "Show drawing
 * tools" flag, combined with the experience-style handling inherited from the base impactor.
 * Initialize looks up the flag, subscribes to its changes and runs both update routines once, and
 * Clear detaches the handler, so each Initialize needs a matching Clear. A change to the drawing
 * flag or to the inherited experience-style flag reruns UpdateToolButtonsStyleDependencies. That
 * method first lets the base apply its own visibility and then applies the drawing-specific rules
 * on top.
 */
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Impactors;
using SellaNex.Composer.Common.Interfaces;
using SellaNex.Presentation.Model.Services;

namespace SellaNex.Composer.Extension.DotNet.Impactors
{
    public class DefaultImageViewEditionImpactor : TitleAndToolsPropertiesViewImpactor
    {
        /// <summary>
        /// Holds the "Visual"/"Show drawing tools" property, or null when the composite lacks it.
        /// When it is null no handler is attached and the overrides below do no more than the base
        /// call.
        /// </summary>
        public DesignPropertyVM ShowDrawingToolsProperty
        {
            get;
            set;
        }

        #region IPropertiesViewImpactor Members

        public override void Initialize(DesignLocalCompositeVM refComposite, PropertiesViewVM refPropertiesView)
        {
            base.Initialize(refComposite, refPropertiesView);

            this.ShowDrawingToolsProperty = Composite.GetProperty("Visual", "Show drawing tools");
            if (this.ShowDrawingToolsProperty != null)
            {
                this.ShowDrawingToolsProperty.ValueChanged += OnShowDrawingToolsValueChanged;

                // Running both updates here makes the editors match the stored values before any
                // change event fires.
                UpdateUseExperienceStyleForToolsEditor();
                UpdateToolButtonsStyleDependencies();
            }
        }

        public override void Clear()
        {
            base.Clear();

            if (this.ShowDrawingToolsProperty != null)
            {
                // The handler is detached before the reference is dropped, so the property cannot
                // call back into a cleared impactor.
                this.ShowDrawingToolsProperty.ValueChanged -= OnShowDrawingToolsValueChanged;
                this.ShowDrawingToolsProperty = null;
            }
        }
        #endregion

        private void OnShowDrawingToolsValueChanged(object sender, MVVM.ViewModel.IFWPropertyChangedEventArgs<DesignValueVM> args)
        {
            // A null new value skips the tool-button refresh, but the experience-style editor's
            // visibility is still recomputed below.
            if (args.NewValue != null)
            {
                UpdateToolButtonsStyleDependencies();
            }

            UpdateUseExperienceStyleForToolsEditor();
        }

        protected override void OnUseExperienceStyleValueChanged(object sender, MVVM.ViewModel.IFWPropertyChangedEventArgs<DesignValueVM> args)
        {
            base.OnUseExperienceStyleValueChanged(sender, args);

            UpdateToolButtonsStyleDependencies();
        }


        protected override void UpdateUseExperienceStyleForToolsEditor()
        {
            if (this.ShowDrawingToolsProperty != null && this.ShowToolSharingButtonProperty != null)
            {
                // This works as a logical OR. Drawing on gives true whatever the sharing flag is;
                // drawing off with sharing on gives true; both off gives false. The casts require
                // both values to be booleans.
                bool visible = (bool)this.ShowDrawingToolsProperty.CurrentValue
                    ? true
                    : (bool)this.ShowToolSharingButtonProperty.CurrentValue;

                NamedValueViewVM useExperienceStyleForToolsView = this.PropertiesView.GetPropertyEditor("UseExperienceStyle" + StylablePropertyType.Tool);
                if (useExperienceStyleForToolsView != null && useExperienceStyleForToolsView.Editor != null)
                {
                    useExperienceStyleForToolsView.IsVisible = visible;
                    // Because UpdateToolButtonsStyleDependencies is virtual, this call runs the
                    // override below with the computed flag.
                    UpdateToolButtonsStyleDependencies(visible);
                }
            }
        }

        /// <summary>
        /// bShowProperties only reaches the base call; the drawing rules below ignore it.
        /// </summary>
        protected override void UpdateToolButtonsStyleDependencies(bool bShowProperties = true)
        {
            base.UpdateToolButtonsStyleDependencies(bShowProperties);

            if (this.ShowDrawingToolsProperty != null)
            {
                // The colour and stroke editors follow the drawing flag directly.
                bool visible = (bool)this.ShowDrawingToolsProperty.CurrentValue;

                NamedValueViewVM AvailableColorsView = this.PropertiesView.GetPropertyEditor("AvailableColors");
                if (AvailableColorsView != null)
                {
                    AvailableColorsView.IsVisible = visible;
                }

                NamedValueViewVM AvailableStrokesView = this.PropertiesView.GetPropertyEditor("AvailableStrokes");
                if (AvailableStrokesView != null)
                {
                    AvailableStrokesView.IsVisible = visible;
                }

                if (this.UseExperienceStyleForToolsProperty != null)
                {
                    // The two icon editors are hidden while the experience style for tools is on;
                    // otherwise they follow the drawing flag. For example, drawing true with style
                    // true gives false, and drawing true with style false gives true.
                    visible = (bool)this.UseExperienceStyleForToolsProperty.CurrentValue ? false : visible;
                    NamedValueViewVM DrawingToolsIconActivatedView = this.PropertiesView.GetPropertyEditor("DrawingToolsIcon");
                    if (DrawingToolsIconActivatedView != null)
                    {
                        DrawingToolsIconActivatedView.IsVisible = visible;
                    }
                    NamedValueViewVM DrawingToolsIconDesactivatedView = this.PropertiesView.GetPropertyEditor("DrawingToolsIconActivated");
                    if (DrawingToolsIconDesactivatedView != null)
                    {
                        DrawingToolsIconDesactivatedView.IsVisible = visible;
                    }
                }
            }
        }
    }
}
