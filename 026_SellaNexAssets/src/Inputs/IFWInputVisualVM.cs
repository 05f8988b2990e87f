/*
 * Turns an input request context into a concrete input view. Setting Context clears any previous
 * view and asks the input manager service for the configuration of the context's data type. It
 * then resolves a language, finds and creates a matching view through the views library, applies
 * keyboard language, flow direction and style, and publishes the result as InputView. Context and
 * InputView both follow one setter sequence: validate, store, run the change hook, notify the
 * property, and raise the typed change event. Each service is checked on the locator before it is
 * resolved, and a missing one leaves the view unset without logging.
 */
namespace SellaNex.Assets.Inputs
{
    using System;
    using System.ComponentModel;

    using SellaNex.Assets.AssetViews;
    using SellaNex.Assets.Common;
    using SellaNex.Assets.Infos;
    using SellaNex.Assets.Inputs.Services;
    using SellaNex.Assets.Services;
    using SellaNex.Attributes;
    using SellaNex.Common;
    using SellaNex.Helpers;
    using SellaNex.MVVM.ViewModel;
    using SellaNex.ServicesLocator.Interfaces;
    using SellaNex.ServicesLocator.Interfaces.Logger;
    using SellaNex.Assets.Visuals;

    public class IFWInputVisualVM : IFWContainableVisualVM
    {
        protected IFWInputRequestContext m_refContext;
        public event IFWPropertyChangedEventHandler<IFWInputRequestContext> ContextChanged;

        public IFWInputRequestContext Context
        {
            get { return m_refContext; }
            // ValidateContextChange ignores assigning the same reference. Otherwise
            // HandleContextChanged rebuilds the view before listeners are notified, so
            // ContextChanged handlers already see the new InputView.
            set
            {
                IFWInputRequestContext refPreviousValue = m_refContext;
                if (ValidateContextChange(refPreviousValue, value))
                {
                    m_refContext = value;
                    HandleContextChanged(refPreviousValue, m_refContext);

                    NotifyPropertyChanged("Context");
                    RaiseContextChanged(refPreviousValue, m_refContext);
                }
            }
        }

        protected void RaiseContextChanged(IFWInputRequestContext refOldValue, IFWInputRequestContext refNewValue)
        {
            if (ContextChanged != null)
            {
                ContextChanged(this, new IFWPropertyChangedEventArgs<IFWInputRequestContext>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Overrides may refuse a change; the default only rejects assigning the current reference
        /// again.
        /// </summary>
        protected virtual bool ValidateContextChange(IFWInputRequestContext refOldValue, IFWInputRequestContext refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        protected virtual void HandleContextChanged(IFWInputRequestContext refOldValue, IFWInputRequestContext refNewValue)
        {
            // Dropping the old context always drops its view first, so a new context that yields
            // no view leaves InputView null rather than stale.
            if (refOldValue != null)
            {
                InputView = null;
            }

            if (refNewValue != null && ServicesLocator != null)
            {
                IFWInputVisualConfiguration refVisualConfig = null;

                if (ServicesLocator.HasService<IIFWInputManagerService>())
                {
                    var refType = refNewValue.DataType;

                    // A keyboard data type other than None takes priority over DataType when
                    // choosing the configuration.
                    if (refNewValue.DesiredInputKeyboardDataType != IFWInputDataType.None)
                    {
                        refType = refNewValue.DesiredInputKeyboardDataType;
                    }

                    refVisualConfig = ServicesLocator.Resolve<IIFWInputManagerService>()
                        .GetInputVisualForData(refType)
                    ;
                }
                

                if (refVisualConfig != null && ServicesLocator.HasService<IIFWInputVisualViewsLibrary>())
                {
                    // The language falls back in order: the context's DesiredLanguage, then the
                    // runtime service's RuntimeLanguage, then the name of the current culture.
                    string strLanguage = null;

                    if (!String.IsNullOrEmpty(refNewValue.DesiredLanguage))
                    {
                        strLanguage = refNewValue.DesiredLanguage;
                    }
                    else if (ServicesLocator.HasService<IIFWRuntimeService>())
                    {
                        strLanguage = ServicesLocator.Resolve<IIFWRuntimeService>().RuntimeLanguage;
                    }                    

                    if (String.IsNullOrEmpty(strLanguage))
                    {
                        strLanguage = System.Globalization.CultureInfo.CurrentCulture.Name;
                    }

                    // The culture is passed as a bare name split into country and region; the
                    // matching against view cultures is left to the library.
                    IFWInputVisualViewInfos refInputViewInfos = ServicesLocator.Resolve<IIFWInputVisualViewsLibrary>().GetInputVisualViewInfos(
                        refVisualConfig.Family, refVisualConfig.Variation, IFWInputVisualCultureInfos.GetCulture(strLanguage), false
                    );

                    if (refInputViewInfos != null)
                    {                        
                        // The new view receives the same context object before it is published.
                        var refView = ServicesLocator.Resolve<IIFWInputVisualViewsLibrary>().Create(refInputViewInfos);
                        refView.Context = refNewValue;

                        if (refView is IIFWLocalizedKeyboardViewVM)
                        {
                            // Without a runtime service, the context's keyboard language and flow
                            // direction are used unchanged. With one, the runtime keyboard
                            // language applies unless the context sets a language other than
                            // Undefined, and the flow direction is recomputed from whichever
                            // language wins.
                            var refLanguage = refNewValue.DesiredKeyboardLanguage;
                            var refFlowDirection = refNewValue.DesiredFlowDirection;

                            if (ServicesLocator.HasService<IIFWRuntimeService>())
                            {
                                refLanguage = ServicesLocator.Resolve<IIFWRuntimeService>().RuntimeKeyboardLanguage;

                                if (refNewValue.DesiredKeyboardLanguage != IFWKeyboardLanguage.Undefined)
                                {
                                    refLanguage = refNewValue.DesiredKeyboardLanguage;
                                }

                                refFlowDirection = IFWKeyboardLanguageHelper.GetFlowDirection(refLanguage);
                            }                            

                            ((IIFWLocalizedKeyboardViewVM)refView).KeyboardLanguage = refLanguage;

                            // The chosen flow direction is pushed back to the requestor only when
                            // one is set.
                            if (refNewValue.RequestSource != null)
                            {
                                refNewValue.RequestSource.FlowDirection = refFlowDirection;
                            }                             
                        }
                        
                        // A style is applied only when the configuration names one and a styles
                        // library exists; the library's lookup result is assigned as is.
                        if (!String.IsNullOrEmpty(refVisualConfig.Style) && ServicesLocator.HasService<IIFWStylesLibrary>())
                        {
                            IFWStyleInfos refStyle = ServicesLocator.Resolve<IIFWStylesLibrary>().GetStyleByName(
                                refInputViewInfos.Type, refVisualConfig.Style);
                            refView.Style = refStyle;
                        }                        

                        // Publishing last means InputViewChanged subscribers get a view whose
                        // context, keyboard language and style are already set.
                        InputView = refView;                        
                    }
                    else
                    {
                        // Logged when the library finds no view for the family, variation and
                        // culture; InputView stays null in that case.
                        IFWLoggerHelper.WriteWarningEntry(
                            ServicesLocator, 
                            "Can't find a correct input control for the given configuration. InputFamily='" + refVisualConfig.Family + "'InputVariation='" + refVisualConfig.Variation + "'; Style='" + refVisualConfig.Style + "'", 
                            IFWLogPriority.Medium);
                    }
                }
            }
        }

        [IFWEditable(true)]
        [IFWShowHeader(false)]
        [Browsable(true)]
        [Category("View|View")]
        public IFWInputVisualViewVM InputView
        {
            get { return m_refInputView; }
            // Same sequence as Context: unchanged values are skipped, then the value is stored,
            // the hook runs, the property is notified, and the base view event is raised before
            // InputViewChanged.
            set
            {
                IFWInputVisualViewVM refPreviousValue = m_refInputView;
                if (ValidateInputViewChange(refPreviousValue, value))
                {
                    m_refInputView = value;
                    HandleInputViewChanged(refPreviousValue, m_refInputView);

                    NotifyPropertyChanged("InputView");
                    RaiseViewChanged(refPreviousValue, m_refInputView);
                    RaiseInputViewChanged(refPreviousValue, m_refInputView);
                }
            }
        }
        protected IFWInputVisualViewVM m_refInputView;

        public event IFWPropertyChangedEventHandler<IFWInputVisualViewVM> InputViewChanged;

        protected void RaiseInputViewChanged(IFWInputVisualViewVM refOldValue, IFWInputVisualViewVM refNewValue)
        {
            if (InputViewChanged != null)
            {
                InputViewChanged(this, new IFWPropertyChangedEventArgs<IFWInputVisualViewVM>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateInputViewChange(IFWInputVisualViewVM refOldValue, IFWInputVisualViewVM refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Empty hook for subclasses, called after the field is updated and before any
        /// notification.
        /// </summary>
        protected virtual void HandleInputViewChanged(IFWInputVisualViewVM refOldValue, IFWInputVisualViewVM refNewValue)
        {
        }

        /// <summary>
        /// The base View is always the current input view, so it changes whenever InputView does.
        /// </summary>
        public override IFWAbstractViewVM View
        {
            get { return m_refInputView; }
        }

        public IFWInputVisualVM(IIFWServicesLocator refServicesLocator)
        {
            ServicesLocator = refServicesLocator;
        }

        /// <summary>
        /// Clearing Context first lets HandleContextChanged drop the view. The explicit InputView =
        /// null then covers a view set while Context was null, and does nothing otherwise.
        /// </summary>
        public override void Dispose()            
        {
            Context = null;
            InputView = null;

            base.Dispose();            
        }
    }
}
