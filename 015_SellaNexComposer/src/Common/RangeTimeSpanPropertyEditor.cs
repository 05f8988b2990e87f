/*
 * Time span editor whose MaxValue is unbounded unless the owner is an AssetModel whose Domain.Data
 * is the string "Video". In that case, MaxValue is taken from the duration that
 * IFWMediaHelper.GetVideoInfos reports through its callback for the asset's "Content" Uri. Setting
 * MaxValue runs a fixed sequence: validate, store, the HandleMaxValueChanged hook, property
 * notification, then the MaxValueChanged event. Subclasses can override the validate and handle
 * steps.
 */
using System;
using SellaNex.Presentation.Common.Services.Dialogs;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.SystemCore.Reflection;
using SellaNex.MVVM.ViewModel;
using SellaNex.Composer.Extensibility.Librairies;
using SellaNex.Helpers;
using SellaNex.Presentation.Model;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Visuals;

namespace SellaNex.Composer.Common
{
    public class RangeTimeSpanPropertyEditor : DefaultPropertyEditor
    {
        /// <summary>
        /// Starts unbounded. Non-video owners keep this value.
        /// </summary>
        protected TimeSpan m_refMaxValue = TimeSpan.MaxValue;
        
        public TimeSpan MaxValue 
        {
            get
            {
                return this.m_refMaxValue;
            }
            set
            {
                TimeSpan refOldValue = this.m_refMaxValue;
                // The default validation rejects a value equal to the current one, so re-setting
                // the same bound raises no notification or event.
                if(this.ValidateMaxValueChange(refOldValue, value))
                {
                    this.m_refMaxValue = value;
                    this.HandleMaxValueChanged(refOldValue, this.m_refMaxValue);
                    this.NotifyPropertyChanged("MaxValue");
                    this.RaiseMaxValueChanged(refOldValue, this.m_refMaxValue);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<TimeSpan> MaxValueChanged;


        protected void RaiseMaxValueChanged(TimeSpan refOldValue, TimeSpan refNewValue)
        {
            if (this.MaxValueChanged != null)
            {
                this.MaxValueChanged(this, new IFWPropertyChangedEventArgs<TimeSpan>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateMaxValueChange(TimeSpan refOldValue, TimeSpan refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Runs after the new value is stored but before listeners are told, so an override sees
        /// the new bound in m_refMaxValue.
        /// </summary>
        protected virtual void HandleMaxValueChanged(TimeSpan refOldValue, TimeSpan refNewValue)
        {
        }

        /// <summary>
        /// Set only when the property is a DesignCompositePropertyVM. Otherwise it stays null and
        /// no duration lookup happens.
        /// </summary>
        protected CompositeModel m_refOwnerModel = null;

        #region Constructors

        public RangeTimeSpanPropertyEditor()
            : base()
        {
        }

        public RangeTimeSpanPropertyEditor(IIFWServicesLocator refServicesLocator, DesignPropertyVM refProperty)
            : base(refServicesLocator, refProperty)
        {
            m_refOwnerModel = (refProperty is DesignCompositePropertyVM) ? (refProperty as DesignCompositePropertyVM).OwnerModel : null;
            this.UpdateMaxValue();
        }

        #endregion

        #region private methods

        private void UpdateMaxValue()
        {
            // Reset first, so that any path that finds no duration leaves the bound unlimited.
            this.MaxValue = TimeSpan.MaxValue;

            try
            {
                // Domain.Data is cast to string. If it holds another type, the cast throws, the
                // outer catch absorbs it, and MaxValue stays at TimeSpan.MaxValue.
                if (this.m_refOwnerModel != null && m_refOwnerModel is AssetModel && (this.m_refOwnerModel as AssetModel).Domain != null
                    && ((string)(m_refOwnerModel as AssetModel).Domain.Data) == "Video")
                {
                    // Takes a reference under the key "RTSPE_UMV", which is released after the
                    // inner try.
                    var refDesignComposite = this.ServicesLocator.Resolve<Interfaces.Services.IDesignCompositeManager>().GetDesignComposite(this.m_refOwnerModel, "RTSPE_UMV");

                    try
                    {
                        DesignPropertyVM refProperty = refDesignComposite.GetProperty("Content");

                        if (refProperty != null)
                        {
                            // A Content value that is not a Uri is passed as null.
                            Uri refAssetPath = refProperty.CurrentValue as Uri;
                            IFWMediaHelper.GetVideoInfos(refAssetPath, (infos) =>
                            {
                                // A null result from the media helper leaves the bound unlimited.
                                if (infos != null)
                                {
                                    this.MaxValue = infos.Duration;
                                }
                            });
                        }
                    }
                    catch (Exception refException)
                    {
                        // A failure to read the content is logged at high priority, and the
                        // reference is still released below.
                        IFWLoggerHelper.WriteDebugEntry(null, "Unable to get duration of the video asset '" + m_refOwnerModel.Name + "'.",
                            IFWLogPriority.High);
                    };

                    // Runs whether or not reading the content succeeded, because the inner catch
                    // does not rethrow.
                    refDesignComposite.RemoveReference("RTSPE_UMV");
                }
            }
            catch (Exception refException)
            {
            }
            
        }
        #endregion
    }
}
