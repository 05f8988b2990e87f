/*
 * Exposes four shape property editors as NamedValueViewVM values fetched from the PropertiesView
 * by property name: fill color, outline color, outline thickness and corner radius. UpdateEditors,
 * run when the PropertiesView's editors change, looks up all four and hands each to its property
 * setter. Every setter follows the same sequence: compare with the held value, store, call an
 * empty virtual hook, raise PropertyChanged, then raise a typed event carrying the old and new
 * values. Unlike the rich-text section, this class disposes none of the editors it holds.
 */
using SellaNex.Assets.Composites;
using SellaNex.Composer.Common;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.SystemCore;

namespace SellaNex.Composer.Extension.DotNet.Sections
{
    /// <summary>
    /// Shape section editor view model
    /// </summary>
    public class ShapeSectionEditorVM : SellaNex.Composer.Common.PropertiesSectionEditorVM
    {

        /// <summary>
        /// Fill color named value editor
        /// </summary>
        public SellaNex.Composer.Common.NamedValueViewVM FillColorEdition
        {
            get
            {
                return m_refFillColorEdition;
            }
            // The field is updated first, so the hook, the PropertyChanged subscribers and the
            // FillColorEditionChanged subscribers all read the new editor through the getter.
            set
            {
                SellaNex.Composer.Common.NamedValueViewVM refOldValue = m_refFillColorEdition;
                // Reassigning the editor already held is a no-op: no hook, no PropertyChanged, no
                // typed event. If a repeated UpdateEditors gets the same instance back, it stays
                // silent.
                if (m_refFillColorEdition != value)
                {
                    m_refFillColorEdition = value;
                    // Empty by default; override it to react to the swap before any listener is
                    // told about it.
                    HandleFillColorEditionChanged(refOldValue, m_refFillColorEdition);
                    NotifyPropertyChanged("FillColorEdition");
                    RaiseFillColorEditionChanged(refOldValue, m_refFillColorEdition);
                }
            }
        }

        // Backing field declaration
        protected SellaNex.Composer.Common.NamedValueViewVM m_refFillColorEdition;

        /// <summary>
        /// Event raised when the <see cref="ShapeSectionEditorVM.FillColorEdition"/> property is changed
        /// </summary>
        public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<SellaNex.Composer.Common.NamedValueViewVM> FillColorEditionChanged;

        /// <summary>
        /// Raise the <see cref="ShapeSectionEditorVM.FillColorEditionChanged"/> event
        /// </summary>
        protected void RaiseFillColorEditionChanged(SellaNex.Composer.Common.NamedValueViewVM refOldValue, SellaNex.Composer.Common.NamedValueViewVM refNewValue)
        {
            // Reading the event into a local means a handler removed between the check and the
            // call cannot leave a null delegate to invoke.
            var evt = FillColorEditionChanged;
            if (null != evt)
            {
                // Handlers get both references, so they can detach from the old editor and attach
                // to the new one. Either reference may be null.
                evt(this, new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<SellaNex.Composer.Common.NamedValueViewVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Response to the FillColorEdition change event
        /// </summary>
        protected virtual void HandleFillColorEditionChanged(SellaNex.Composer.Common.NamedValueViewVM refOldValue, SellaNex.Composer.Common.NamedValueViewVM refNewValue)
        {
        }

        /// <summary>
        /// Outline color named value editor
        /// </summary>
        public SellaNex.Composer.Common.NamedValueViewVM OutlineColorEdition
        {
            get
            {
                return m_refOutlineColorEdition;
            }
            set
            {
                SellaNex.Composer.Common.NamedValueViewVM refOldValue = m_refOutlineColorEdition;
                // Null counts as a value here: going from an editor to null runs the full
                // sequence, while null to null does nothing.
                if (m_refOutlineColorEdition != value)
                {
                    m_refOutlineColorEdition = value;
                    // Runs before NotifyPropertyChanged, so an override can prepare any state a
                    // bound view reads when it refreshes.
                    HandleOutlineColorEditionChanged(refOldValue, m_refOutlineColorEdition);
                    NotifyPropertyChanged("OutlineColorEdition");
                    RaiseOutlineColorEditionChanged(refOldValue, m_refOutlineColorEdition);
                }
            }
        }

        // Backing field declaration
        protected SellaNex.Composer.Common.NamedValueViewVM m_refOutlineColorEdition;

        /// <summary>
        /// Event raised when the <see cref="ShapeSectionEditorVM.OutlineColorEdition"/> property is changed
        /// </summary>
        public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<SellaNex.Composer.Common.NamedValueViewVM> OutlineColorEditionChanged;

        /// <summary>
        /// Raise the <see cref="ShapeSectionEditorVM.OutlineColorEditionChanged"/> event
        /// </summary>
        protected void RaiseOutlineColorEditionChanged(SellaNex.Composer.Common.NamedValueViewVM refOldValue, SellaNex.Composer.Common.NamedValueViewVM refNewValue)
        {
            // With no subscribers the raise is skipped entirely; PropertyChanged has already fired
            // by this point either way.
            var evt = OutlineColorEditionChanged;
            if (null != evt)
            {
                evt(this, new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<SellaNex.Composer.Common.NamedValueViewVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Response to the OutlineColorEdition change event
        /// </summary>
        protected virtual void HandleOutlineColorEditionChanged(SellaNex.Composer.Common.NamedValueViewVM refOldValue, SellaNex.Composer.Common.NamedValueViewVM refNewValue)
        {
        }

        /// <summary>
        /// Outline thickness named value editor
        /// </summary>
        public SellaNex.Composer.Common.NamedValueViewVM OutlineThicknessEdition
        {
            get
            {
                return m_refOutlineThicknessEdition;
            }
            set
            {
                SellaNex.Composer.Common.NamedValueViewVM refOldValue = m_refOutlineThicknessEdition;
                if (m_refOutlineThicknessEdition != value)
                {
                    m_refOutlineThicknessEdition = value;
                    // An override here receives the old editor in refOldValue while the new one is
                    // already stored in the field.
                    HandleOutlineThicknessEditionChanged(refOldValue, m_refOutlineThicknessEdition);
                    NotifyPropertyChanged("OutlineThicknessEdition");
                    RaiseOutlineThicknessEditionChanged(refOldValue, m_refOutlineThicknessEdition);
                }
            }
        }

        // Backing field declaration
        protected SellaNex.Composer.Common.NamedValueViewVM m_refOutlineThicknessEdition;

        /// <summary>
        /// Event raised when the <see cref="ShapeSectionEditorVM.OutlineThicknessEdition"/> property is changed
        /// </summary>
        public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<SellaNex.Composer.Common.NamedValueViewVM> OutlineThicknessEditionChanged;

        /// <summary>
        /// Raise the <see cref="ShapeSectionEditorVM.OutlineThicknessEditionChanged"/> event
        /// </summary>
        protected void RaiseOutlineThicknessEditionChanged(SellaNex.Composer.Common.NamedValueViewVM refOldValue, SellaNex.Composer.Common.NamedValueViewVM refNewValue)
        {
            var evt = OutlineThicknessEditionChanged;
            if (null != evt)
            {
                evt(this, new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<SellaNex.Composer.Common.NamedValueViewVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Response to the OutlineThicknessEdition change event
        /// </summary>
        protected virtual void HandleOutlineThicknessEditionChanged(SellaNex.Composer.Common.NamedValueViewVM refOldValue, SellaNex.Composer.Common.NamedValueViewVM refNewValue)
        {
        }

        /// <summary>
        /// Radius named value editor
        /// </summary>
        public SellaNex.Composer.Common.NamedValueViewVM RadiusEdition
        {
            get
            {
                return m_refRadiusEdition;
            }
            set
            {
                SellaNex.Composer.Common.NamedValueViewVM refOldValue = m_refRadiusEdition;
                // Same guard as the other editions, so RadiusEditionChanged fires at most once for
                // each assignment that passes the != check.
                if (m_refRadiusEdition != value)
                {
                    m_refRadiusEdition = value;
                    HandleRadiusEditionChanged(refOldValue, m_refRadiusEdition);
                    NotifyPropertyChanged("RadiusEdition");
                    RaiseRadiusEditionChanged(refOldValue, m_refRadiusEdition);
                }
            }
        }

        // Backing field declaration
        protected SellaNex.Composer.Common.NamedValueViewVM m_refRadiusEdition;

        /// <summary>
        /// Event raised when the <see cref="ShapeSectionEditorVM.RadiusEdition"/> property is changed
        /// </summary>
        public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<SellaNex.Composer.Common.NamedValueViewVM> RadiusEditionChanged;

        /// <summary>
        /// Raise the <see cref="ShapeSectionEditorVM.RadiusEditionChanged"/> event
        /// </summary>
        protected void RaiseRadiusEditionChanged(SellaNex.Composer.Common.NamedValueViewVM refOldValue, SellaNex.Composer.Common.NamedValueViewVM refNewValue)
        {
            var evt = RadiusEditionChanged;
            if (null != evt)
            {
                evt(this, new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<SellaNex.Composer.Common.NamedValueViewVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Response to the RadiusEdition change event
        /// </summary>
        protected virtual void HandleRadiusEditionChanged(SellaNex.Composer.Common.NamedValueViewVM refOldValue, SellaNex.Composer.Common.NamedValueViewVM refNewValue)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ShapeSectionEditorVM"/> class
        /// </summary>
        public ShapeSectionEditorVM()
        {
        }

        /// <summary>
        /// PropertiesView editors have changed, need to update view model
        /// </summary>
        protected override void UpdateEditors()
        {
            base.UpdateEditors();

            // With no PropertiesView the four editions are left untouched and keep whatever
            // editors they held after the last refresh.
            if (null != this.PropertiesView)
            {
                // The lookup uses the shape property's name, which differs from the view-model
                // name: FillColorEdition takes the editor that GetPropertyEditor returns for
                // BackgroundColor.
                this.FillColorEdition = this.PropertiesView.GetPropertyEditor("BackgroundColor", null);
                // OutlineColorEdition maps to BorderColor. If the view returns a different editor
                // than before, OutlineColorEditionChanged fires with both.
                this.OutlineColorEdition = this.PropertiesView.GetPropertyEditor("BorderColor", null);
                // OutlineThicknessEdition maps to BorderThickness.
                this.OutlineThicknessEdition = this.PropertiesView.GetPropertyEditor("BorderThickness", null);
                // RadiusEdition maps to CornerRadius. The four assignments run in this order, so
                // listeners of a later edition already see the earlier editions updated.
                this.RadiusEdition = this.PropertiesView.GetPropertyEditor("CornerRadius", null);
            }
        }
    }
}
