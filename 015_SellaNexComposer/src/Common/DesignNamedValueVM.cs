/*
 * Wraps one named design value as a view model that pairs a definition, which supplies the value
 * type and its conversions, with the current DesignValueVM. Each property setter runs the same
 * sequence: a virtual Handle…Changed hook, then a property-changed notification, then a typed
 * changed event. The hooks keep reference tags, nested ValueUpdated subscriptions and binding
 * summary provider disposal in step with whatever objects are current. ValueUpdated fires both
 * when Value is replaced and when the held value reports its own update. The static
 * ConvertPropertyValue rewrites a value when its context path changes, and ChangeValueContext
 * applies that result through the abstract SetValue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SellaNex.Composer.Common.Interfaces;
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.Composer.Common.Referencing;
using SellaNex.Composer.Contracts.Services;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Common.Debug;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Contracts;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using SellaNex.Helpers;

namespace SellaNex.Composer.Common
{
   /// <summary>
   /// Derived classes supply SetValue and may override GetContextModel, CheckValueValid and the
   /// change hooks. The base GetContextModel returns null, so without an override no binding
   /// summary provider is ever built.
   /// </summary>
   public abstract class DesignNamedValueVM : IFWViewModel, IDebugReferencableInstance
   {
      #region Constructors

      /// <summary>
      /// Leaves ServicesLocator and Definition null, so the conversion helpers and GetDefaultValue
      /// fail until a definition is assigned.
      /// </summary>
      public DesignNamedValueVM()
      {
      }

      public DesignNamedValueVM(IIFWServicesLocator refServicesLocator, DesignNamedValueDefinitionVM refDefinition)
      {
         // ServicesLocator is assigned first, so an override of HandleDefinitionChanged triggered
         // by the next line already sees it.
         ServicesLocator = refServicesLocator;
         // Assigned through the property setter, so the virtual HandleDefinitionChanged and the
         // change events run here, before the body of any derived constructor.
         Definition = refDefinition;
      }

      #endregion

      #region Abstract Methods

      #region Setters

      /// <summary>
      /// Overriden implements so that conversion between value types can be made
      /// </summary>
      /// <param name="refProperty"></param>
      public abstract void SetValue(DesignValueVM refProperty);

      #endregion

      #endregion

      #region Properties

      #region Definition

      /// <summary>
      /// Written only through the Definition setter, so reference tags stay balanced between the
      /// old and new definitions.
      /// </summary>
      protected DesignNamedValueDefinitionVM m_refDefinition;

      public DesignNamedValueDefinitionVM Definition
      {
         get { return m_refDefinition; }
         set
         {
            // The old value is captured before the field is overwritten, because both the hook and
            // the event need it.
            DesignNamedValueDefinitionVM refOldValue = m_refDefinition;
            if (m_refDefinition != value)
            {
               m_refDefinition = value;
               // The hook runs before notification, so property-changed listeners already see the
               // reference tags moved to the new definition.
               HandleDefinitionChanged(refOldValue, m_refDefinition);
               NotifyPropertyChanged("Definition");
               RaiseDefinitionChanged(refOldValue, m_refDefinition);
            }
         }
      }

      #region Definition Changed

      public event IFWPropertyChangedEventHandler<DesignNamedValueDefinitionVM> DefinitionChanged;
      protected void RaiseDefinitionChanged(DesignNamedValueDefinitionVM refOldValue, DesignNamedValueDefinitionVM refNewValue)
      {
         if (DefinitionChanged != null)
         {
            DefinitionChanged(this, new IFWPropertyChangedEventArgs<DesignNamedValueDefinitionVM>(refOldValue, refNewValue));
         }
      }

      #endregion

      #endregion

      #region Value

      /// <summary>
      /// Holds the value whose ValueUpdated is forwarded. Assigning the field directly would bypass
      /// the subscription handling in HandleValueChanged.
      /// </summary>
      protected DesignValueVM m_refValue;

      public DesignValueVM Value
      {
         get
         {
            return m_refValue;
         }
         // Only derived classes can replace the value, typically from SetValue, so outside code
         // changes it through SetValue or ChangeValueContext.
         protected set
         {
            DesignValueVM refOldValue = m_refValue;
            if (m_refValue != value)
            {
               m_refValue = value;
               HandleValueChanged(refOldValue, m_refValue);
               NotifyPropertyChanged("Value");
               RaiseValueChanged(refOldValue, m_refValue);
               // ValueUpdated follows ValueChanged on every replacement, so a listener that only
               // cares about any change needs just ValueUpdated.
               RaiseValueUpdated();
            }
         }
      }

      #region Value Changed

      public event IFWPropertyChangedEventHandler<DesignValueVM> ValueChanged;
      protected void RaiseValueChanged(DesignValueVM refOldValue, DesignValueVM refNewValue)
      {
         if (ValueChanged != null)
         {
            ValueChanged(this, new IFWPropertyChangedEventArgs<DesignValueVM>(refOldValue, refNewValue));
         }
      }

      #endregion

      #endregion

      #region BindingSummaryProvider

      /// <summary>
      /// The current provider is owned by this object: replacing it, or setting it to null,
      /// disposes the previous instance in HandleBindingSummaryProviderChanged.
      /// </summary>
      protected DesignReferenceSummaryProviderVM m_refBindingSummaryProvider;

      public DesignReferenceSummaryProviderVM BindingSummaryProvider
      {
         get { return m_refBindingSummaryProvider; }
         set
         {
            DesignReferenceSummaryProviderVM refOldValue = m_refBindingSummaryProvider;
            if (m_refBindingSummaryProvider != value)
            {
               m_refBindingSummaryProvider = value;
               HandleBindingSummaryProviderChanged(refOldValue, m_refBindingSummaryProvider);
               NotifyPropertyChanged("BindingSummaryProvider");
               RaiseBindingSummaryProviderChanged(refOldValue, m_refBindingSummaryProvider);
            }
         }
      }

      #region BindingSummaryProvider Changed

      public event IFWPropertyChangedEventHandler<DesignReferenceSummaryProviderVM> BindingSummaryProviderChanged;
      protected void RaiseBindingSummaryProviderChanged(DesignReferenceSummaryProviderVM refOldValue, DesignReferenceSummaryProviderVM refNewValue)
      {
         if (BindingSummaryProviderChanged != null)
         {
            BindingSummaryProviderChanged(this, new IFWPropertyChangedEventArgs<DesignReferenceSummaryProviderVM>(refOldValue, refNewValue));
         }
      }

      #endregion

      #endregion

      #region UpdateExtendedInfos

      /// <summary>
      /// Toggling this flag rebuilds or clears BindingSummaryProvider through
      /// HandleUpdateExtendedInfosChanged.
      /// </summary>
      protected bool m_refUpdateExtendedInfos;

      public bool UpdateExtendedInfos
      {
         get { return m_refUpdateExtendedInfos; }
         set
         {
            Boolean refOldValue = m_refUpdateExtendedInfos;
            if (m_refUpdateExtendedInfos != value)
            {
               m_refUpdateExtendedInfos = value;
               HandleUpdateExtendedInfosChanged(refOldValue, m_refUpdateExtendedInfos);
               NotifyPropertyChanged("UpdateExtendedInfos");
               RaiseUpdateExtendedInfosChanged(refOldValue, m_refUpdateExtendedInfos);
            }
         }
      }

      #region UpdateExtendedInfos Changed

      public event IFWPropertyChangedEventHandler<bool> UpdateExtendedInfosChanged;
      protected void RaiseUpdateExtendedInfosChanged(bool refOldValue, bool refNewValue)
      {
         if (UpdateExtendedInfosChanged != null)
         {
            UpdateExtendedInfosChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
         }
      }

      #endregion

      #endregion

      #region Feedbacks

      /// <summary>
      /// Null means no feedback at all. AddFeedback creates the collection lazily and
      /// RemoveFeedback sets it back to null when it empties.
      /// </summary>
      protected IFWObservableCollection<NamedValueFeedback> m_refFeedbacks;

      public IFWObservableCollection<NamedValueFeedback> Feedbacks
      {
         get { return m_refFeedbacks; }
         set
         {
            IFWObservableCollection<NamedValueFeedback> refOldValue = m_refFeedbacks;
            if (m_refFeedbacks != value)
            {
               m_refFeedbacks = value;
               HandleFeedbacksChanged(refOldValue, m_refFeedbacks);
               NotifyPropertyChanged("Feedbacks");
               RaiseFeedbacksChanged(refOldValue, m_refFeedbacks);
            }
         }
      }

      #region Feedbacks Changed

      public event IFWPropertyChangedEventHandler<IFWObservableCollection<NamedValueFeedback>> FeedbacksChanged;
      protected void RaiseFeedbacksChanged(IFWObservableCollection<NamedValueFeedback> refOldValue, IFWObservableCollection<NamedValueFeedback> refNewValue)
      {
         if (FeedbacksChanged != null)
         {
            FeedbacksChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<NamedValueFeedback>>(refOldValue, refNewValue));
         }
      }

      #endregion

      #endregion

      #region ServicesLocator

      /// <summary>
      /// Get the object in charge of providing system services
      /// </summary>
      public IIFWServicesLocator ServicesLocator { get; protected set; }

      #endregion

      #region ReferenceInfos

      /// <summary>
      /// Plain auto-property with no change notification, unlike the other properties.
      /// </summary>
      public IReferencableInstanceInfo ReferenceInfos { get; set; }

      #endregion

      #endregion

      #region Events

      #region Value Updated

      /// <summary>
      /// Raised without old and new values, both on direct replacement and when the held
      /// DesignValueVM reports its own ValueUpdated.
      /// </summary>
      public event EventHandler<EventArgs> ValueUpdated;

      protected void RaiseValueUpdated()
      {
         if (ValueUpdated != null)
         {
            ValueUpdated(this, new EventArgs());
         }
      }

      #endregion

      #region Event handling

      /// <summary>
      /// Subscribed to the current Value's ValueUpdated by HandleValueChanged, so nested updates
      /// bubble up as this object's ValueUpdated.
      /// </summary>
      protected void OnNestedValueUpdated(object sender, EventArgs e)
      {
         RaiseValueUpdated();
      }

      #endregion

      #endregion

      #region Change handling

      #region Definition

      /// <summary>
      /// Implementations may listen for ValueDefinition changes
      /// </summary>
      protected virtual void HandleDefinitionChanged(DesignNamedValueDefinitionVM refOldValue, DesignNamedValueDefinitionVM refNewValue)
      {
         // Releases the tag added when this definition was assigned. Every assignment of a
         // non-null definition pairs an AddReference with a later RemoveReference once it is
         // replaced or cleared.
         if (refOldValue != null)
         {
            refOldValue.RemoveReference("DNV_D");
         }

         if (refNewValue != null)
         {
            refNewValue.AddReference("DNV_D");
         }
      }

      #endregion

      #region Value

      /// <summary>
      /// Implementations may listen for Value changes
      /// </summary>
      protected virtual void HandleValueChanged(DesignValueVM refOldValue, DesignValueVM refNewValue)
      {
         // Unsubscribing from the old value keeps a replaced value from still raising this
         // object's ValueUpdated.
         if (refOldValue != null)
         {
            refOldValue.ValueUpdated -= OnNestedValueUpdated;
            refOldValue.RemoveReference("DNV_Va");
         }

         if (refNewValue != null)
         {
            // The new value is tagged and subscribed, and HandleValueChanged undoes both when the
            // value is later replaced or cleared.
            refNewValue.AddReference("DNV_Va");
            refNewValue.ValueUpdated += OnNestedValueUpdated;
         }
      }
      #endregion

      #region BindingSummaryProvider

      /// <summary>
      /// Implementations may listen for BindingSummaryProvider changes
      /// </summary>
      protected virtual void HandleBindingSummaryProviderChanged(DesignReferenceSummaryProviderVM refOldValue, DesignReferenceSummaryProviderVM refNewValue)
      {
         // Only the old provider is disposed. The new one is stored without further setup, so the
         // setter hands ownership of it to this object.
         if (refOldValue != null)
         {
            refOldValue.Dispose();
         }
      }

      #endregion

      #region UpdateExtendedInfos

      /// <summary>
      /// Implementations may listen for UpdateExtendedInfos changes
      /// </summary>
      protected virtual void HandleUpdateExtendedInfosChanged(bool refOldValue, bool refNewValue)
      {
         //Rebuild the BindingSummaryProvider
         UpdateBindingSummaryProvider();
      }

      #endregion

      #region Feedbacks

      /// <summary>
      /// Implementations may listen for Feedbacks changes
      /// </summary>
      /// <param name="refOldValue"></param>
      /// <param name="refNewValue"></param>
      protected virtual void HandleFeedbacksChanged(IFWObservableCollection<NamedValueFeedback> refOldValue, IFWObservableCollection<NamedValueFeedback> refNewValue)
      {

      }

      #endregion

      #endregion

      #region Helper Methods

      /// <summary>
      /// Convert the value using the definition's value type
      /// </summary>
      /// <param name="refValue"></param>
      /// <returns></returns>
      protected Object ConvertValue(Object refValue)
      {
         // Delegates to the definition's value type and throws if Definition or its ValueType is
         // null.
         return Definition.ValueType.ConvertValue(refValue);
      }

      /// <summary>
      /// Convert the value as a string using the definition's value type
      /// </summary>
      /// <param name="refValue"></param>
      /// <returns></returns>
      protected String ConvertValueToString(Object refValue)
      {
         // The format produced by the conversion is discarded; the overload below returns it to
         // the caller.
         ValuePropertyValueFormats refFormat = default(ValuePropertyValueFormats);
         return Definition.ValueType.ConvertValueToString(refValue, out refFormat);
      }

      /// <summary>
      /// Convert the value as a string using the definition's value type
      /// </summary>
      /// <param name="refValue"></param>
      /// <param name="refFormat"></param>
      /// <returns></returns>
      protected String ConvertValueToString(Object refValue, out ValuePropertyValueFormats refFormat)
      {
         // Same conversion, also returning the format the value type chose.
         return Definition.ValueType.ConvertValueToString(refValue, out refFormat);
      }

      /// <summary>
      /// Convert the value as a valuePropertyValueModel using the definition's value type
      /// </summary>
      /// <param name="refValue"></param>
      /// <returns></returns>
      protected ValuePropertyValueModel ConvertValueToPropertyValueModel(Object refValue)
      {
         // A null value yields a fresh model with its default ValueFormat and ExplicitValue, and
         // no conversion call is made.
         ValuePropertyValueFormats refFormat;
         ValuePropertyValueModel refValueModel = new ValuePropertyValueModel();

         if (refValue != null)
         {
            String refValueStr = ConvertValueToString(refValue, out refFormat);
            refValueModel.ValueFormat = refFormat;
            refValueModel.ExplicitValue = refValueStr;
         }

         return refValueModel;
      }

      /// <summary>
      /// Create the bindingSummary
      /// </summary>
      protected void UpdateBindingSummaryProvider()
      {
         // A new provider is created on every call when enabled, even if one already exists; the
         // setter disposes the previous one.
         if (UpdateExtendedInfos)
         {
            var refContextModel = GetContextModel();
            if (refContextModel != null)
            {
               // Requires a context model from an override of GetContextModel; with the base
               // implementation the else branch always clears the provider.
               BindingSummaryProvider = new DesignReferenceSummaryProviderVM(ServicesLocator, refContextModel);
            }
            else
            {
               BindingSummaryProvider = null;
            }
         }
         else
         {
            BindingSummaryProvider = null;
         }
      }

      #endregion

      /// <summary>
      /// Overridden to expose the model whose ReferenceContext and binding summary describe this
      /// value.
      /// </summary>
      public virtual AbstractModel GetContextModel()
      {
         return null;
      }

      /// <summary>
      /// Return the ReferenceContext to use if this namedValue must be included in a reference context.
      /// This is usefull for exemple for getting context infos about a binded context 
      /// </summary>
      /// <returns></returns>
      public SellaNex.Presentation.Model.Model.ReferenceContext.ReferenceContext GerReferenceContext()
      {
         // Returns null when there is no context model, and otherwise that model's
         // ReferenceContext.
         var refContextModel = GetContextModel();
         return refContextModel == null ? null : refContextModel.ReferenceContext;
      }

      /// <summary>
      /// Returns an IDesignValueVM representing the default value to assign to this value
      /// </summary>
      /// <returns></returns>
      public virtual DesignValueVM GetDefaultValue()
      {
         // Ends as null when the type is neither special-cased nor creatable to a non-null
         // instance, for example when CreateInstance yields null.
         DesignValueVM refValue = null;
         try
         {
            Object refExplicitValue = null;
            Boolean bDontUseExplicitValue = false;

            //If value type represents an string
            if (Definition.ValueType.SystemType == typeof(String))
            {
               // Strings default to an empty explicit value rather than null.
               refExplicitValue = "";
            }
            else if (Definition.ValueType.SystemType == typeof(Uri))
            {
               // Uri gets an explicit value of null: the flag makes the wrap below happen even
               // though refExplicitValue stays null.
               bDontUseExplicitValue = true;
            }
            else if (Definition.ValueType.SystemType == typeof(IFWTypeface))
            {
               refExplicitValue = IFWFontHelper.DefaultTypeface;
            }
            // If value type represents an interface, it is not possible to instanciate it by default
            else if (Definition.ValueType.SystemType.IsInterface)
            {
               // Interfaces cannot be instantiated, so they too get an explicit null value instead
               // of a creation attempt.
               bDontUseExplicitValue = true;
            }
            //Else we believe we can create a default instance
            else
            {
               // For a value type this yields its zero value, for example a boxed 0 for int. A
               // type without a public parameterless constructor throws instead, which the catch
               // turns into a DesignDefaultValueVM.
               refExplicitValue = Activator.CreateInstance(Definition.ValueType.SystemType);
            }


            // The flag distinguishes an intended explicit null, for Uri and interfaces, from a
            // creation that produced nothing.
            if (refExplicitValue != null || bDontUseExplicitValue)
            {
               refValue = new DesignExplicityValueVM(refExplicitValue);
            }
         }
         catch (Exception)
         {
            //Exception has been thrown while trying to create a default instance. Try to handle as default value
            refValue = new DesignDefaultValueVM();
         }

         return refValue;
      }

      /// <summary>
      /// Check if the value is valid.
      /// Return true if no error.
      /// WArning : the value is not asigned yet. So this method must by overrided.
      /// see DesignCompositeBindingValueVM
      /// </summary>
      /// <param name="refValue"></param>
      /// <returns></returns>
      public virtual Boolean CheckValueValid(DesignValueVM refValue)
      {
         // The base accepts every value; overrides validate the candidate before it is assigned.
         return true;
      }

      /// <summary>
      /// Change the value context from the refOldContextPath to the other one.
      /// So if the value is a context property, it subpath must be modified like the refOldContextPath and refNewContextPath are.
      /// Example :
      ///   Value = DomainComponent/S[1]/P[1]
      ///   oldContext = DomainComponent/S[1]
      ///   newContext  = DomainComponent
      ///   Call ChangeValueContext(oldContext, newContext)
      ///   Finaly Value = "DomainComponent/P[1]"
      /// Return true if the value has been modified else the original value has been kept.
      /// If the return value is true, the change is accepted and may be asigned.
      /// If false, it has been rejected (some refaults due to the new context for example) the value 
      /// must not be modified.
      /// </summary>
      /// <param name="refOldContext"></param>
      /// <param name="refNewContext"></param>
      /// <returns></returns>
      public virtual Boolean ChangeValueContext(String refOldContext, String refNewContext)
      {
         // Converts the current Value; a null result means the change was not applicable or not
         // accepted, and Value is left untouched.
         DesignValueVM refValue = ConvertPropertyValue(ServicesLocator, Value, refOldContext, refNewContext);
         if (refValue != null)
         {
            // Goes through the abstract SetValue so the derived class can convert or wrap the new
            // value before storing it.
            SetValue(refValue);
            return true;
         }
         return false;
      }

      /// <summary>
      /// Add a feedback
      /// </summary>
      /// <param name="refFeedback"></param>
      public void AddFeedback(NamedValueFeedback refFeedback)
      {
         // Creating the collection goes through the setter, so FeedbacksChanged fires here and not
         // on each later Add.
         if (Feedbacks == null)
         {
            Feedbacks = new IFWObservableCollection<NamedValueFeedback>();
         }

         Feedbacks.Add(refFeedback);
      }

      /// <summary>
      /// Remove a feedback
      /// </summary>
      /// <param name="refFeedback"></param>
      public void RemoveFeedback(NamedValueFeedback refFeedback)
      {
         if (Feedbacks != null)
         {
            Feedbacks.Remove(refFeedback);

            // Clearing the collection once it is empty restores the invariant that an empty
            // feedback list is represented by null.
            if (Feedbacks.Count() == 0)
            {
               Feedbacks = null;
            }
         }
      }

      #region Dispose

      /// <summary>
      /// Clearing through the setters disposes the summary provider, releases the definition tag,
      /// and unsubscribes from and untags the value, which also raises ValueChanged and
      /// ValueUpdated before the base disposal.
      /// </summary>
      public override void Dispose()
      {
         BindingSummaryProvider = null;
         Definition = null;
         Value = null;
         base.Dispose();
      }

      #endregion

      #region STATIC Methods

      /// <summary>
      /// Convert an existent value (propertyValue) to accept future changes of context
      /// </summary>
      /// <param name="refPropertyValue">Property value instance</param>
      /// <param name="strSourceContextPath">Actual context path</param>
      /// <param name="strTargetContextPath">Future context path</param>
      /// <returns></returns>
      public static DesignValueVM ConvertPropertyValue(IIFWServicesLocator refServicesLocator, DesignValueVM refPropertyValue, String strSourceContextPath, String strTargetContextPath)
      {
         #region DesignConverterBindingValueVM

         // Converter bindings are handled here and never reach the path-based rules below; they
         // return either a rebuilt converter or null.
         if (refPropertyValue is DesignConverterBindingValueVM)
         {
            if (strSourceContextPath != strTargetContextPath)
            {
               var refConverterPropertyValue = refPropertyValue as DesignConverterBindingValueVM;

               // The model is cloned so that changing the inputs' context leaves the original
               // converter value unchanged.
               var refNewPropertyValue = new DesignConverterBindingValueVM(refConverterPropertyValue.Definition, refConverterPropertyValue.Model.Clone(refServicesLocator) as ConvertedPropertyValueModel);

               Boolean bResult = false;
               foreach (var refInput in refNewPropertyValue.Inputs)
               {
                  // The non-short-circuiting |= makes every input change context, and the new
                  // converter is returned if at least one of them accepted the change.
                  bResult |= refInput.ChangeValueContext(strSourceContextPath, strTargetContextPath);
               }
               if (bResult)
               {
                  return refNewPropertyValue;
               }
            }
            return null;
         }

         #endregion

         #region No paths

         // An unchanged context path needs no conversion. This also covers both paths being null.
         if (strSourceContextPath == strTargetContextPath)
         {
            return null;
         }

         #endregion

         #region Target path is null : Resolve ContextPropertyFetching and missing bindings

         // Removing the context: values that depended on the old context are turned into explicit
         // bindings or reset to defaults.
         if (strSourceContextPath != null && strTargetContextPath == null)
         {
            // DesignContextPropertyFetchingValueVM
            if (refPropertyValue is DesignContextPropertyFetchingValueVM)
            {
               var refContextPropertyValue = refPropertyValue as DesignContextPropertyFetchingValueVM;
               String strContextProperty = refContextPropertyValue.PropertyPath;

               String strContextPropertyPath = refServicesLocator.Resolve<IDesignCompositeManager>().GetContextFullPropertyPath(strSourceContextPath, strContextProperty);

               if (!String.IsNullOrWhiteSpace(strContextPropertyPath))
               {
                  // Requires a non-empty source name before the separator; a separator at index 0
                  // or none at all falls through to a default value.
                  int refIndex = strContextPropertyPath.IndexOf("://", StringComparison.Ordinal);
                  // Change Context Property Fetching to Composite Binding value (with explicit path + informations)
                  if (refIndex > 0)
                  {
                     String strSourceName = strContextPropertyPath.Substring(0, refIndex);
                     String strContextPropertyShortPath = strContextPropertyPath.Substring(refIndex + 3);
                     // [CURRENT] is replaced with [1] here, as in the other branches, before the
                     // path is used in a composite binding.
                     strContextPropertyShortPath = strContextPropertyShortPath.Replace("[CURRENT]", "[1]");

                     // An unknown source name falls through to a default value instead of
                     // producing a binding without a source.
                     var refExternalAsset = refServicesLocator.Resolve<IPresentationService>().Presentation.GetExternalAsset(strSourceName);
                     if (refExternalAsset != null)
                     {
                        var refExternalAssetModel = refExternalAsset.Model as ExternalAssetModel;

                        return new DesignCompositeBindingValueVM(refExternalAssetModel, strContextPropertyShortPath);
                     }
                  }
                  return new DesignDefaultValueVM();
               }
               return new DesignDefaultValueVM();
            }
            // Check Request values
            else if (refPropertyValue is DesignCompositeBindingValueVM && (refPropertyValue as DesignCompositeBindingValueVM).Source is VisualModel &&
               (((refPropertyValue as DesignCompositeBindingValueVM).Source as VisualModel).VisualContext is TemplateContext) &&
                refServicesLocator.Resolve<IDesignCompositeManager>().GetFullVisualContextPath((((refPropertyValue as DesignCompositeBindingValueVM).Source as VisualModel).VisualContext)) != strTargetContextPath)
            {
               // A request value tied to a template context is reset whenever that context's full
               // path differs from the target; with a null target this means any non-null context
               // path.
               return new DesignDefaultValueVM();
            }

         }

         #endregion

         #region Target path is set

         else if (strTargetContextPath != null)
         {

            #region DesignContextPropertyFetchingValueVM

            // Set only for context fetching values and for composite bindings on an external
            // asset; every other value ends with the final null.
            String strValuePath = null;
            if (refPropertyValue is DesignContextPropertyFetchingValueVM)
            {
               var refContextPropertyFetchingPropertyValue = refPropertyValue as DesignContextPropertyFetchingValueVM;
               String strContextPropertyPath = refContextPropertyFetchingPropertyValue.PropertyPath;
               strValuePath = refServicesLocator.Resolve<IDesignCompositeManager>().GetContextFullPropertyPath(strSourceContextPath, strContextPropertyPath);
               if (strValuePath == null)
               {
                  // A fetching value whose full path cannot be resolved in the old context is
                  // reset to a default value.
                  return new DesignDefaultValueVM();
               }
            }
            #endregion
            #region DesignCompositeBindingValueVM
            else if (refPropertyValue is DesignCompositeBindingValueVM && (refPropertyValue as DesignCompositeBindingValueVM).Source is ExternalAssetModel)
            {
               var refCompositeBindingValue = refPropertyValue as DesignCompositeBindingValueVM;
               strValuePath = refCompositeBindingValue.Source.Name + "://" + refCompositeBindingValue.PropertyPath;
            }
            // Check Request values
            else if (refPropertyValue is DesignCompositeBindingValueVM && (refPropertyValue as DesignCompositeBindingValueVM).Source is VisualModel &&
                     ((refPropertyValue as DesignCompositeBindingValueVM).Source as VisualModel).VisualContext is TemplateContext &&
                     refServicesLocator.Resolve<IDesignCompositeManager>().GetFullVisualContextPath((((refPropertyValue as DesignCompositeBindingValueVM).Source as VisualModel).VisualContext)) != strTargetContextPath)
            {
               return new DesignDefaultValueVM();
            }

            #endregion

            #region Convert from path

            if (strValuePath != null)
            {
               String strNewSourcePath = strTargetContextPath;

               int refIndex = strValuePath.IndexOf("://", StringComparison.Ordinal);
               if (refIndex == -1)
               {
                  // A value path without a source separator cannot be matched against the target
                  // context and is reset.
                  return new DesignDefaultValueVM();
               }

               String strOldSource = strValuePath.Substring(0, refIndex);
               String strOldPath = strValuePath.Substring(refIndex + 3);

               // strTargetContextPath is split at its own separator index. A target path without
               // a source prefix matches no source.
               int refNewIndex = strNewSourcePath.IndexOf("://", StringComparison.Ordinal);
               String strNewSource = refNewIndex == -1 ? null : strNewSourcePath.Substring(0, refNewIndex);
               String strNewPath = refNewIndex == -1 ? "" : strNewSourcePath.Substring(refNewIndex + 3);
               Boolean bResult = true;

               // The value can become context-relative only when it comes from the same source as
               // the target context and the target path is a prefix of the value path.
               if (strOldSource == strNewSource)
               {
                  strOldPath = strOldPath.TrimEnd(new[] { '/', '\\' });
                  strNewPath = strNewPath.TrimEnd(new[] { '/', '\\' });

                  // Both paths are split on either slash, and trailing slashes are removed first
                  // so they do not create an empty last segment.
                  String[] refOldPathTab = strOldPath.Split(new[] { '\\', '/' });
                  String[] refNewPathTab = strNewPath.Split(new[] { '\\', '/' });

                  // A target path longer than the value path can never be its prefix, so the value
                  // stays absolute.
                  if (refNewPathTab.Length <= refOldPathTab.Length)
                  {
                     //Normarlize the old path using the new path
                     int j = 0;
                     foreach (String strNewPathElement in refNewPathTab)
                     {
                        String strOldPathElement = refOldPathTab[j];

                        // A whole [CURRENT] segment in the target matches any indexed segment of
                        // the value and normalizes it; for value a/s/[2]/p and target
                        // a/s/[CURRENT], segment [2] becomes [CURRENT].
                        if (strNewPathElement == "[CURRENT]" && strOldPathElement.StartsWith("["))
                        {
                           refOldPathTab[j] = "[CURRENT]";
                        }
                        else if (strNewPathElement != strOldPathElement)
                        {
                           bResult = false;
                           break;
                        }
                        j++;
                     }

                     if (bResult)
                     {
                        // Rejoins the normalized segments with forward slashes; in the example
                        // this gives a/s/[CURRENT]/p.
                        String strValueShortPath = "";
                        // new Value path
                        foreach (String strValuePathElement in refOldPathTab)
                        {
                           if (strValueShortPath != "")
                           {
                              strValueShortPath = strValueShortPath + "/" + strValuePathElement;
                           }
                           else
                           {
                              strValueShortPath = strValuePathElement;
                           }
                        }

                        //Get new short Value Path
                        strValueShortPath = strValueShortPath.Replace(strNewPath, "");
                        // After the target path a/s/[CURRENT] is removed the example leaves /p,
                        // and trimming gives p.
                        strValueShortPath = strValueShortPath.TrimStart(new[] { '/', '\\' });
                        strValueShortPath = strValueShortPath.Replace("[CURRENT]", "[1]");

                        // Change value type to ContextProperty fetching
                        return new DesignContextPropertyFetchingValueVM("DomainComponent/" + strValueShortPath);
                     }
                  }
                  else
                  {
                     bResult = false;
                  }
               }
               else
               {
                  bResult = false;
               }

               // Keep the binding value as ContextProperty fetching
               if (!bResult && refPropertyValue is DesignContextPropertyFetchingValueVM)
               {
                  //Remove '[CURRENT]' because bindings expression don't work with it but [1] works.
                  strOldPath = strOldPath.Replace("[CURRENT]", "[1]");

                  //Convert the final value explicitly
                  var refExternalAsset = refServicesLocator.Resolve<IPresentationService>().Presentation.GetExternalAsset(strOldSource);
                  if (refExternalAsset != null)
                  {
                     var refExternalAssetModel = refExternalAsset.Model as ExternalAssetModel;

                     // The binding uses the old source and path, so it keeps pointing at the same
                     // data without depending on any context.
                     return new DesignCompositeBindingValueVM(refExternalAssetModel, strOldPath);
                  }

                  // Reached when the old source name no longer resolves to an external asset.
                  return new DesignDefaultValueVM();
               }
            }

            #endregion

         }

         #endregion


         #region Unapplicable or nothing

         // Also reached by a composite binding on an external asset that fails the prefix match,
         // so it keeps its current value.
         return null;

         #endregion
      }

      #endregion

   }
}
