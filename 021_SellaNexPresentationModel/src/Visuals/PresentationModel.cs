/*
 * Models the root of a presentation document: scalar settings such as ids, data path, language,
 * size, platform and loading-indicator options, plus observable child collections of layers,
 * spaces, resources, contracts, converters, external assets, remote presentations and CMS items,
 * and one sequence. Most settable properties share one pipeline: a virtual Validate check, then
 * the field store, a virtual Handle hook, NotifyPropertyChanged and finally a typed Changed event.
 * The Handle hooks for collections move event subscriptions from the old collection to the new
 * one. Item add and remove handlers then hand each child the services locator, unique names from
 * the naming service, the visual context, and listener notifications. Lookup methods walk the tree
 * by name or by URI-like path. Clone builds a copy through FillPropertiesFrom, and the MoveItem
 * overloads reparent visuals while m_bIgnoreModelUnreferencing is raised.
 */
#region using

using SellaNex.Common;
using SellaNex.Events;
using SellaNex.Helpers;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.Presentation.Common.Helpers;
using SellaNex.Presentation.Model.CollectionItemProviders;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Contracts;
using SellaNex.Presentation.Model.CMS;
using SellaNex.Presentation.Model.Interfaces;
using SellaNex.Presentation.Model.Language;
using SellaNex.Presentation.Model.ModelListeners;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Remoting;
using SellaNex.Presentation.Model.Resources;
using SellaNex.Presentation.Model.Sequences;
using SellaNex.Presentation.Model.Services;
using SellaNex.Presentation.Model.Uris;
using SellaNex.Presentation.XmlModel.Interfaces;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Resources;
using SellaNex.SystemCore;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;

#endregion using

namespace SellaNex.Presentation.Model.Visuals
{
  /// <summary>
  /// Root visual model of a presentation. The constructor builds every child collection through its
  /// setter, so the subscriptions described in the Handle hooks are active from construction on.
  /// </summary>
  public class PresentationModel : VisualModel
  {
    /// <summary>
    /// The setter calls ValidateIdChange first and does nothing when it returns false, which by
    /// default means the value is unchanged. Otherwise the field is stored before HandleIdChanged,
    /// NotifyPropertyChanged and IdChanged run, so every one of them already reads the new value
    /// through the getter.
    /// </summary>
    public string Id
    {
      get { return m_refId; }
      set
      {
        string strOldValue = m_refId;
        if (ValidateIdChange(strOldValue, value))
        {
          m_refId = value;
          HandleIdChanged(strOldValue, m_refId);
          NotifyPropertyChanged("Id");
          RaiseIdChanged(strOldValue, m_refId);
        }
      }
    }

    /// <summary>
    /// Raised last in the Id setter, after the general property notification, with the old and new
    /// strings.
    /// </summary>
    public event IFWPropertyChangedEventHandler<string> IdChanged;

    /// <summary>
    /// Does nothing when no handler is subscribed; otherwise passes this model as sender along with
    /// both values.
    /// </summary>
    protected void RaiseIdChanged(string refOldValue, string refNewValue)
    {
      if (IdChanged != null)
      {
        IdChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
      }
    }

    /// <summary>
    /// By default a change is accepted only when the strings differ by content, so null and the
    /// empty string count as different values. Overrides can veto a change by returning false.
    /// </summary>
    protected virtual bool ValidateIdChange(string refOldValue, string refRequestedValue)
    {
      return (refOldValue != refRequestedValue);
    }

    /// <summary>
    /// Empty hook that runs after the field is stored and before any notification; subclasses can
    /// react here.
    /// </summary>
    protected virtual void HandleIdChanged(string refOldValue, string refNewValue)
    {
    }

    /// <summary>
    /// Same pipeline as Id, with its own validate and handle hooks; the field starts as an empty
    /// string.
    /// </summary>
    public string OriginalId
    {
      get { return m_refOriginalId; }
      set
      {
        string strOldValue = m_refOriginalId;
        if (ValidateOriginalIdChange(strOldValue, value))
        {
          m_refOriginalId = value;
          HandleOriginalIdChanged(strOldValue, m_refOriginalId);
          NotifyPropertyChanged("OriginalId");
          RaiseOriginalIdChanged(strOldValue, m_refOriginalId);
        }
      }
    }

    public event IFWPropertyChangedEventHandler<string> OriginalIdChanged;

    protected void RaiseOriginalIdChanged(string refOldValue, string refNewValue)
    {
      if (OriginalIdChanged != null)
      {
        OriginalIdChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
      }
    }

    protected virtual bool ValidateOriginalIdChange(string refOldValue, string refRequestedValue)
    {
      return (refOldValue != refRequestedValue);
    }

    protected virtual void HandleOriginalIdChanged(string refOldValue, string refNewValue)
    {
    }

    /// <summary>
    /// Unlike Id, the notification carries the old and new values. HandleDataPathChanged copies the
    /// new path into the runtime service when one is registered.
    /// </summary>
    public string DataPath
    {
      get { return m_strDataPath; }
      set
      {
        string strOldValue = m_strDataPath;
        if (ValidateDataPathChange(strOldValue, value))
        {
          m_strDataPath = value;
          HandleDataPathChanged(strOldValue, m_strDataPath);
          NotifyPropertyChanged("DataPath", strOldValue, value);
          RaiseDataPathChanged(strOldValue, m_strDataPath);
        }
      }
    }

    public event IFWPropertyChangedEventHandler<string> DataPathChanged;

    protected void RaiseDataPathChanged(string refOldValue, string refNewValue)
    {
      if (DataPathChanged != null)
      {
        DataPathChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
      }
    }

    /// <summary>
    /// Stored and announced only; HandleLanguageChanged does nothing in this class.
    /// </summary>
    public string Language
    {
      get { return m_strLanguage; }
      set
      {
        string strOldValue = m_strLanguage;
        if (ValidateLanguageChange(strOldValue, value))
        {
          m_strLanguage = value;
          HandleLanguageChanged(strOldValue, m_strLanguage);
          NotifyPropertyChanged("Language", strOldValue, value);
          RaiseLanguageChanged(strOldValue, m_strLanguage);
        }
      }
    }

    public event IFWPropertyChangedEventHandler<string> LanguageChanged;

    protected void RaiseLanguageChanged(string refOldValue, string refNewValue)
    {
      if (LanguageChanged != null)
      {
        LanguageChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
      }
    }

    /// <summary>
    /// The default validation compares dictionary references, so adding or removing entries in the
    /// current dictionary raises nothing; only assigning a different dictionary goes through the
    /// pipeline.
    /// </summary>
    public Dictionary<string, LanguageModel> AvailableLanguages
    {
      get { return m_refAvailableLanguages; }
      set
      {
        Dictionary<string, LanguageModel> refOldValue = m_refAvailableLanguages;
        if (ValidateAvailableLanguagesChange(refOldValue, value))
        {
          m_refAvailableLanguages = value;
          HandleAvailableLanguagesChanged(refOldValue, m_refAvailableLanguages);
          NotifyPropertyChanged("AvailableLanguages");
          RaiseAvailableLanguagesChanged(refOldValue, m_refAvailableLanguages);
        }
      }
    }

    public event IFWPropertyChangedEventHandler<Dictionary<string, LanguageModel>> AvailableLanguagesChanged;

    protected void RaiseAvailableLanguagesChanged(Dictionary<string, LanguageModel> refOldValue, Dictionary<string, LanguageModel> refNewValue)
    {
      if (AvailableLanguagesChanged != null)
      {
        AvailableLanguagesChanged(this, new IFWPropertyChangedEventArgs<Dictionary<string, LanguageModel>>(refOldValue, refNewValue));
      }
    }

    /// <summary>
    /// HandleStartUpSpaceChanged moves this model's referencer registration from the old space to
    /// the new one. UnreferenceModel sets this back to null when the referenced space is
    /// unreferenced.
    /// </summary>
    public SpaceModel StartUpSpace
    {
      get { return m_refStartUpSpace; }
      set
      {
        SpaceModel refOldValue = m_refStartUpSpace;
        if (ValidateStartUpSpaceChange(refOldValue, value))
        {
          m_refStartUpSpace = value;
          HandleStartUpSpaceChanged(refOldValue, m_refStartUpSpace);
          NotifyPropertyChanged("StartUpSpace", refOldValue, value);
          RaiseStartUpSpaceChanged(refOldValue, m_refStartUpSpace);
        }
      }
    }

    public event IFWPropertyChangedEventHandler<SpaceModel> StartUpSpaceChanged;

    protected void RaiseStartUpSpaceChanged(SpaceModel refOldValue, SpaceModel refNewValue)
    {
      if (StartUpSpaceChanged != null)
      {
        StartUpSpaceChanged(this, new IFWPropertyChangedEventArgs<SpaceModel>(refOldValue, refNewValue));
      }
    }

    /// <summary>
    /// Stored and announced only; its Handle hook is empty and the field starts as null.
    /// </summary>
    public string DataSetsFile
    {
      get { return m_strDataSetsFile; }
      set
      {
        string strOldValue = m_strDataSetsFile;
        if (ValidateDataSetsFileChange(strOldValue, value))
        {
          m_strDataSetsFile = value;
          HandleDataSetsFileChanged(strOldValue, m_strDataSetsFile);
          NotifyPropertyChanged("DataSetsFile", strOldValue, value);
          RaiseDataSetsFileChanged(strOldValue, m_strDataSetsFile);
        }
      }
    }

    public event IFWPropertyChangedEventHandler<string> DataSetsFileChanged;

    protected void RaiseDataSetsFileChanged(string refOldValue, string refNewValue)
    {
      if (DataSetsFileChanged != null)
      {
        DataSetsFileChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
      }
    }

    /// <summary>
    /// Defaults to 1920. The default validation rejects only the unchanged value, so zero or
    /// negative widths pass. HandleWidthChanged forwards the change to the model listener.
    /// </summary>
    public int Width
    {
      get { return m_nWidth; }
      set
      {
        int refOldValue = m_nWidth;
        if (ValidateWidthChange(refOldValue, value))
        {
          m_nWidth = value;
          HandleWidthChanged(refOldValue, m_nWidth);
          NotifyPropertyChanged("Width", refOldValue, value);
          RaiseWidthChanged(refOldValue, m_nWidth);
        }
      }
    }

    public event IFWPropertyChangedEventHandler<int> WidthChanged;

    protected void RaiseWidthChanged(int refOldValue, int refNewValue)
    {
      if (WidthChanged != null)
      {
        WidthChanged(this, new IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
      }
    }

    /// <summary>
    /// Defaults to 1080 and follows the same rules as Width, including the forward to the listener.
    /// </summary>
    public int Height
    {
      get { return m_nHeight; }
      set
      {
        int refOldValue = m_nHeight;
        if (ValidateHeightChange(refOldValue, value))
        {
          m_nHeight = value;
          HandleHeightChanged(refOldValue, m_nHeight);
          NotifyPropertyChanged("Height", refOldValue, value);
          RaiseHeightChanged(refOldValue, m_nHeight);
        }
      }
    }

    public event IFWPropertyChangedEventHandler<int> HeightChanged;

    protected void RaiseHeightChanged(int refOldValue, int refNewValue)
    {
      if (HeightChanged != null)
      {
        HeightChanged(this, new IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
      }
    }

    /// <summary>
    /// Defaults to IFWKeyboardLanguage.French; the Handle hook is empty.
    /// </summary>
    public IFWKeyboardLanguage KeyboardLanguage
    {
      get { return m_refKeyboardLanguage; }
      set
      {
        IFWKeyboardLanguage refOldValue = m_refKeyboardLanguage;
        if (ValidateKeyboardLanguageChange(refOldValue, value))
        {
          m_refKeyboardLanguage = value;
          HandleKeyboardLanguageChanged(refOldValue, m_refKeyboardLanguage);
          NotifyPropertyChanged("KeyboardLanguage");
          RaiseKeyboardLanguageChanged(refOldValue, m_refKeyboardLanguage);
        }
      }
    }

    public event IFWPropertyChangedEventHandler<IFWKeyboardLanguage> KeyboardLanguageChanged;

    protected void RaiseKeyboardLanguageChanged(IFWKeyboardLanguage refOldValue, IFWKeyboardLanguage refNewValue)
    {
      if (KeyboardLanguageChanged != null)
      {
        KeyboardLanguageChanged(this, new IFWPropertyChangedEventArgs<IFWKeyboardLanguage>(refOldValue, refNewValue));
      }
    }

    protected virtual bool ValidateKeyboardLanguageChange(IFWKeyboardLanguage refOldValue, IFWKeyboardLanguage refRequestedValue)
    {
      return (refOldValue != refRequestedValue);
    }

    protected virtual void HandleKeyboardLanguageChanged(IFWKeyboardLanguage refOldValue, IFWKeyboardLanguage refNewValue)
    {
    }

    /// <summary>
    /// Marked as a registered children collection. Assigning a different collection instance makes
    /// HandleLayersChanged unhook the old instance, clear its items' visual context, and wire the
    /// new one.
    /// </summary>
    [IFWRegisterChildrenCollection]
    public IFWObservableCollectionEx<LayerModel> Layers
    {
      get { return m_refLayers; }
      set
      {
        IFWObservableCollectionEx<LayerModel> refOldValue = m_refLayers;
        if (ValidateLayersChange(refOldValue, value))
        {
          m_refLayers = value;
          HandleLayersChanged(refOldValue, m_refLayers);
          NotifyPropertyChanged("Layers", refOldValue, value);
          RaiseLayersChanged(refOldValue, m_refLayers);
        }
      }
    }

    public event IFWPropertyChangedEventHandler<IFWObservableCollectionEx<LayerModel>> LayersChanged;

    protected void RaiseLayersChanged(IFWObservableCollectionEx<LayerModel> refOldValue, IFWObservableCollectionEx<LayerModel> refNewValue)
    {
      if (LayersChanged != null)
      {
        LayersChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollectionEx<LayerModel>>(refOldValue, refNewValue));
      }
    }

    /// <summary>
    /// Registered children collection. Replacing it rewires the Spaces handlers, which also drive
    /// listener notifications and snapshot-resource cleanup for removed spaces.
    /// </summary>
    [IFWRegisterChildrenCollection]
    public IFWObservableCollectionEx<SpaceModel> Spaces
    {
      get { return m_refSpaces; }
      set
      {
        IFWObservableCollectionEx<SpaceModel> refOldValue = m_refSpaces;
        if (ValidateSpacesChange(refOldValue, value))
        {
          m_refSpaces = value;
          HandleSpacesChanged(refOldValue, m_refSpaces);
          NotifyPropertyChanged("Spaces", refOldValue, value);
          RaiseSpacesChanged(refOldValue, m_refSpaces);
        }
      }
    }

    public event IFWPropertyChangedEventHandler<IFWObservableCollectionEx<SpaceModel>> SpacesChanged;

    protected void RaiseSpacesChanged(IFWObservableCollectionEx<SpaceModel> refOldValue, IFWObservableCollectionEx<SpaceModel> refNewValue)
    {
      if (SpacesChanged != null)
      {
        SpacesChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollectionEx<SpaceModel>>(refOldValue, refNewValue));
      }
    }

    /// <summary>
    /// Registered children collection. Items added later go through the naming service for unique
    /// keys and are reported to the listener with their position.
    /// </summary>
    [IFWRegisterChildrenCollection]
    public IFWObservableCollectionEx<ResourceModel> Resources
    {
      get { return m_refResources; }
      set
      {
        IFWObservableCollectionEx<ResourceModel> refOldValue = m_refResources;
        if (ValidateResourcesChange(refOldValue, value))
        {
          m_refResources = value;
          HandleResourcesChanged(refOldValue, m_refResources);
          NotifyPropertyChanged("Resources", refOldValue, value);
          RaiseResourcesChanged(refOldValue, m_refResources);
        }
      }
    }

    public event IFWPropertyChangedEventHandler<IFWObservableCollectionEx<ResourceModel>> ResourcesChanged;

    protected void RaiseResourcesChanged(IFWObservableCollectionEx<ResourceModel> refOldValue, IFWObservableCollectionEx<ResourceModel> refNewValue)
    {
      if (ResourcesChanged != null)
      {
        ResourcesChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollectionEx<ResourceModel>>(refOldValue, refNewValue));
      }
    }

    /// <summary>
    /// Registered children collection. Its items receive the services locator and unique names on
    /// add but no visual context.
    /// </summary>
    [IFWRegisterChildrenCollection]
    public IFWObservableCollectionEx<ContractModel> Contracts
    {
      get { return m_refContracts; }
      set
      {
        IFWObservableCollectionEx<ContractModel> refOldValue = m_refContracts;
        if (ValidateContractsChange(refOldValue, value))
        {
          m_refContracts = value;
          HandleContractsChanged(refOldValue, m_refContracts);
          NotifyPropertyChanged("Contracts", refOldValue, value);
          RaiseContractsChanged(refOldValue, m_refContracts);
        }
      }
    }

    public event IFWPropertyChangedEventHandler<IFWObservableCollectionEx<ContractModel>> ContractsChanged;

    protected void RaiseContractsChanged(IFWObservableCollectionEx<ContractModel> refOldValue, IFWObservableCollectionEx<ContractModel> refNewValue)
    {
      if (ContractsChanged != null)
      {
        ContractsChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollectionEx<ContractModel>>(refOldValue, refNewValue));
      }
    }

    /// <summary>
    /// Registered children collection, wired like Contracts.
    /// </summary>
    [IFWRegisterChildrenCollection]
    public IFWObservableCollectionEx<ExternalAssetModel> ExternalAssets
    {
      get { return m_refExternalAssets; }
      set
      {
        IFWObservableCollectionEx<ExternalAssetModel> refOldValue = m_refExternalAssets;
        if (ValidateExternalAssetsChange(refOldValue, value))
        {
          m_refExternalAssets = value;
          HandleExternalAssetsChanged(refOldValue, m_refExternalAssets);
          NotifyPropertyChanged("ExternalAssets", refOldValue, value);
          RaiseExternalAssetsChanged(refOldValue, m_refExternalAssets);
        }
      }
    }

    public event IFWPropertyChangedEventHandler<IFWObservableCollectionEx<ExternalAssetModel>> ExternalAssetsChanged;

    protected void RaiseExternalAssetsChanged(IFWObservableCollectionEx<ExternalAssetModel> refOldValue, IFWObservableCollectionEx<ExternalAssetModel> refNewValue)
    {
      if (ExternalAssetsChanged != null)
      {
        ExternalAssetsChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollectionEx<ExternalAssetModel>>(refOldValue, refNewValue));
      }
    }

    /// <summary>
    /// Registered children collection. Unlike most collection setters, the notification here
    /// carries no old and new values.
    /// </summary>
    [IFWRegisterChildrenCollection]
    public IFWObservableCollectionEx<ExternalConvertersModel> Converters
    {
      get { return m_refConverters; }
      set
      {
        IFWObservableCollectionEx<ExternalConvertersModel> refOldValue = m_refConverters;
        if (ValidateConvertersChange(refOldValue, value))
        {
          m_refConverters = value;
          HandleConvertersChanged(refOldValue, m_refConverters);
          NotifyPropertyChanged("Converters");
          RaiseConvertersChanged(refOldValue, m_refConverters);
        }
      }
    }

    public event IFWPropertyChangedEventHandler<IFWObservableCollectionEx<ExternalConvertersModel>> ConvertersChanged;

    protected void RaiseConvertersChanged(IFWObservableCollectionEx<ExternalConvertersModel> refOldValue, IFWObservableCollectionEx<ExternalConvertersModel> refNewValue)
    {
      if (ConvertersChanged != null)
      {
        ConvertersChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollectionEx<ExternalConvertersModel>>(refOldValue, refNewValue));
      }
    }

    protected virtual bool ValidateConvertersChange(IFWObservableCollectionEx<ExternalConvertersModel> refOldValue, IFWObservableCollectionEx<ExternalConvertersModel> refRequestedValue)
    {
      return (refOldValue != refRequestedValue);
    }

    /// <summary>
    /// Marked as a registered single child. HandleSequenceChanged passes the services locator to
    /// the new sequence and may rename its tree through the naming service.
    /// </summary>
    [IFWRegisterChild]
    public SequenceModel Sequence
    {
      get { return m_refSequence; }
      set
      {
        SequenceModel refOldValue = m_refSequence;
        if (ValidateSequenceChange(refOldValue, value))
        {
          m_refSequence = value;
          HandleSequenceChanged(refOldValue, m_refSequence);
          NotifyPropertyChanged("Sequence", refOldValue, value);
          RaiseSequenceChanged(refOldValue, m_refSequence);
        }
      }
    }

    public event IFWPropertyChangedEventHandler<SequenceModel> SequenceChanged;

    protected void RaiseSequenceChanged(SequenceModel refOldValue, SequenceModel refNewValue)
    {
      if (SequenceChanged != null)
      {
        SequenceChanged(this, new IFWPropertyChangedEventArgs<SequenceModel>(refOldValue, refNewValue));
      }
    }

    /// <summary>
    /// Defaults to true; the Handle hook is empty.
    /// </summary>
    public bool ShowLoadingIndicator
    {
      get { return m_refShowLoadingIndicator; }
      set
      {
        bool refOldValue = m_refShowLoadingIndicator;
        if (ValidateShowLoadingIndicatorChange(refOldValue, value))
        {
          m_refShowLoadingIndicator = value;
          HandleShowLoadingIndicatorChanged(refOldValue, m_refShowLoadingIndicator);
          NotifyPropertyChanged("ShowLoadingIndicator", refOldValue, value);
          RaiseShowLoadingIndicatorChanged(refOldValue, m_refShowLoadingIndicator);
        }
      }
    }

    public event IFWPropertyChangedEventHandler<bool> ShowLoadingIndicatorChanged;

    protected void RaiseShowLoadingIndicatorChanged(bool refOldValue, bool refNewValue)
    {
      if (ShowLoadingIndicatorChanged != null)
      {
        ShowLoadingIndicatorChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
      }
    }

    protected virtual bool ValidateShowLoadingIndicatorChange(bool refOldValue, bool refRequestedValue)
    {
      return (refOldValue != refRequestedValue);
    }

    protected virtual void HandleShowLoadingIndicatorChanged(bool refOldValue, bool refNewValue)
    {
    }

    /// <summary>
    /// Starts as null. HandleLoadingIndicatorStyleChanged forwards every accepted change to the
    /// model listener.
    /// </summary>
    public string LoadingIndicatorStyle
    {
      get { return m_refLoadingIndicatorStyle; }
      set
      {
        string strOldValue = m_refLoadingIndicatorStyle;
        if (ValidateLoadingIndicatorStyleChange(strOldValue, value))
        {
          m_refLoadingIndicatorStyle = value;
          HandleLoadingIndicatorStyleChanged(strOldValue, m_refLoadingIndicatorStyle);
          NotifyPropertyChanged("LoadingIndicatorStyle", strOldValue, value);
          RaiseLoadingIndicatorStyleChanged(strOldValue, m_refLoadingIndicatorStyle);
        }
      }
    }

    public event IFWPropertyChangedEventHandler<string> LoadingIndicatorStyleChanged;

    protected void RaiseLoadingIndicatorStyleChanged(string refOldValue, string refNewValue)
    {
      if (LoadingIndicatorStyleChanged != null)
      {
        LoadingIndicatorStyleChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
      }
    }

    protected virtual bool ValidateLoadingIndicatorStyleChange(string refOldValue, string refRequestedValue)
    {
      return (refOldValue != refRequestedValue);
    }

    protected virtual void HandleLoadingIndicatorStyleChanged(string refOldValue, string refNewValue)
    {
      // Assumes any listener set on this model implements IPresentationModelListener, because the
      // result of the as cast is used directly.
      if (this.ModelListener != null)
      {
        (this.ModelListener as IPresentationModelListener).NotifyLoadingIndicatorStyleChanged(refOldValue, refNewValue);
      }
    }

    /// <summary>
    /// Defaults to false. The event is raised by RaisAllowRemoteControlChanged, after the property
    /// notification.
    /// </summary>
    public bool AllowRemoteControl
    {
      get { return m_refAllowRemoteControl; }
      set
      {
        bool refOldValue = m_refAllowRemoteControl;
        if (ValidateAllowRemoteControlChange(refOldValue, value))
        {
          m_refAllowRemoteControl = value;
          HandleAllowRemoteControlChanged(refOldValue, m_refAllowRemoteControl);
          NotifyPropertyChanged("AllowRemoteControl", refOldValue, value);
          RaisAllowRemoteControlChanged(refOldValue, m_refAllowRemoteControl);
        }
      }
    }

    public event IFWPropertyChangedEventHandler<bool> AllowRemoteControlChanged;

    protected void RaisAllowRemoteControlChanged(bool refOldValue, bool refNewValue)
    {
      if (AllowRemoteControlChanged != null)
      {
        AllowRemoteControlChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
      }
    }

    protected virtual bool ValidateAllowRemoteControlChange(bool refOldValue, bool refRequestedValue)
    {
      return (refOldValue != refRequestedValue);
    }

    protected virtual void HandleAllowRemoteControlChanged(bool refOldValue, bool refNewValue)
    {
    }

    /// <summary>
    /// Registered children collection. GetRemoteStrictPresentation and
    /// GetRemoteAmbiguousPresentation search it.
    /// </summary>
    [IFWRegisterChildrenCollection]
    public IFWObservableCollectionEx<RemotePresentationModel> RemotePresentations
    {
      get { return m_refRemotePresentations; }
      set
      {
        IFWObservableCollectionEx<RemotePresentationModel> refOldValue = m_refRemotePresentations;
        if (ValidateRemotePresentationsChange(refOldValue, value))
        {
          m_refRemotePresentations = value;
          HandleRemotePresentationsChanged(refOldValue, m_refRemotePresentations);
          NotifyPropertyChanged("RemotePresentations", refOldValue, value);
          RaiseRemotePresentationsChanged(refOldValue, m_refRemotePresentations);
        }
      }
    }

    public event IFWPropertyChangedEventHandler<IFWObservableCollectionEx<RemotePresentationModel>> RemotePresentationsChanged;

    protected void RaiseRemotePresentationsChanged(IFWObservableCollectionEx<RemotePresentationModel> refOldValue, IFWObservableCollectionEx<RemotePresentationModel> refNewValue)
    {
      if (RemotePresentationsChanged != null)
      {
        RemotePresentationsChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollectionEx<RemotePresentationModel>>(refOldValue, refNewValue));
      }
    }

    /// <summary>
    /// Defaults to 17. The notification carries no old and new values, and the Handle hook is
    /// empty.
    /// </summary>
    public int ApiNumber
    {
      get { return m_refApiNumber; }
      set
      {
        int refOldValue = m_refApiNumber;
        if (ValidateApiNumberChange(refOldValue, value))
        {
          m_refApiNumber = value;
          HandleApiNumberChanged(refOldValue, m_refApiNumber);
          NotifyPropertyChanged("ApiNumber");
          RaiseApiNumberChanged(refOldValue, m_refApiNumber);
        }
      }
    }

    public event IFWPropertyChangedEventHandler<int> ApiNumberChanged;

    protected void RaiseApiNumberChanged(int refOldValue, int refNewValue)
    {
      if (ApiNumberChanged != null)
      {
        ApiNumberChanged(this, new IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
      }
    }

    protected virtual bool ValidateApiNumberChange(int refOldValue, int refRequestedValue)
    {
      return (refOldValue != refRequestedValue);
    }

    protected virtual void HandleApiNumberChanged(int refOldValue, int refNewValue)
    {
    }

    /// <summary>
    /// Bypasses the validate, handle and event pipeline. It compares nullable values directly and
    /// only sends the property notification with both values; assigning null to null does nothing.
    /// </summary>
    public DateTime? LastModificationDate
    {
      get { return m_refLastModificationDate; }
      set
      {
        DateTime? refOldValue = m_refLastModificationDate;
        if (m_refLastModificationDate != value)
        {
          m_refLastModificationDate = value;
          NotifyPropertyChanged("LastModificationDate", refOldValue, value);
        }
      }
    }

    /// <summary>
    /// Same reduced pipeline as LastModificationDate: a content comparison of strings, then the
    /// notification only.
    /// </summary>
    public string SnapshotPath
    {
      get { return m_refSnapshotPath; }
      set
      {
        string refOldValue = m_refSnapshotPath;
        if (m_refSnapshotPath != value)
        {
          m_refSnapshotPath = value;
          NotifyPropertyChanged("SnapshotPath", refOldValue, value);
        }
      }
    }

    /// <summary>
    /// Defaults to Platform.windows. HandlePlatformChanged forwards changes to the model listener.
    /// </summary>
    public Platform Platform
    {
      get { return m_ePlatform; }
      set
      {
        Platform refOldValue = m_ePlatform;
        if (ValidatePlatformChange(refOldValue, value))
        {
          m_ePlatform = value;
          HandlePlatformChanged(refOldValue, m_ePlatform);
          NotifyPropertyChanged("Platform", refOldValue, value);
          RaisePlatformChanged(refOldValue, m_ePlatform);
        }
      }
    }

    public event IFWPropertyChangedEventHandler<Platform> PlatformChanged;

    protected void RaisePlatformChanged(Platform refOldValue, Platform refNewValue)
    {
      if (PlatformChanged != null)
      {
        PlatformChanged(this, new IFWPropertyChangedEventArgs<Platform>(refOldValue, refNewValue));
      }
    }

    /// <summary>
    /// Registered children collection. HandleCMSItemsChanged subscribes nothing, so items added
    /// here get no services locator, naming or listener notification from this class.
    /// </summary>
    [IFWRegisterChildrenCollection]
    public IFWObservableCollectionEx<CMSModel> CMSItems
    {
      get { return m_refCMSItems; }
      set
      {
        IFWObservableCollectionEx<CMSModel> refOldValue = m_refCMSItems;
        if (ValidateCMSItemsChange(refOldValue, value))
        {
          m_refCMSItems = value;
          HandleCMSItemsChanged(refOldValue, m_refCMSItems);
          NotifyPropertyChanged("CMSItems", refOldValue, value);
          RaiseCMSItemsChanged(refOldValue, m_refCMSItems);
        }
      }
    }

    /// <summary>
    /// Defaults to false. The notification carries no values, and the Handle hook is empty.
    /// </summary>
    public bool NavigateWithKeyboardEnabled
    {
      get { return m_refNavigateWithKeyboardEnabled; }
      set
      {
        bool refOldValue = m_refNavigateWithKeyboardEnabled;
        if (ValidateNavigateWithKeyboardEnabledChange(refOldValue, value))
        {
          m_refNavigateWithKeyboardEnabled = value;
          HandleNavigateWithKeyboardEnabledChanged(refOldValue, m_refNavigateWithKeyboardEnabled);
          NotifyPropertyChanged("NavigateWithKeyboardEnabled");
          RaiseNavigateWithKeyboardEnabledChanged(refOldValue, m_refNavigateWithKeyboardEnabled);
        }
      }
    }

    public event IFWPropertyChangedEventHandler<bool> NavigateWithKeyboardEnabledChanged;

    protected void RaiseNavigateWithKeyboardEnabledChanged(bool refOldValue, bool refNewValue)
    {
      if (NavigateWithKeyboardEnabledChanged != null)
      {
        NavigateWithKeyboardEnabledChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
      }
    }

    /// <summary>
    /// Raised after CMSItems is replaced with a different collection instance.
    /// </summary>
    public event IFWPropertyChangedEventHandler<IFWObservableCollectionEx<CMSModel>> CMSItemsChanged;

    protected void RaiseCMSItemsChanged(IFWObservableCollectionEx<CMSModel> refOldValue, IFWObservableCollectionEx<CMSModel> refNewValue)
    {
      if (CMSItemsChanged != null)
      {
        CMSItemsChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollectionEx<CMSModel>>(refOldValue, refNewValue));
      }
    }

    protected virtual bool ValidateNavigateWithKeyboardEnabledChange(bool refOldValue, bool refRequestedValue)
    {
      return (refOldValue != refRequestedValue);
    }

    protected virtual void HandleNavigateWithKeyboardEnabledChanged(bool refOldValue, bool refNewValue)
    {
    }

    /// <summary>
    /// Id fields start empty rather than null, so the first assignment of an empty string is
    /// rejected by the default validation.
    /// </summary>
    protected string m_refId = String.Empty;
    protected string m_refOriginalId = String.Empty;
    protected string m_strDataPath = "";
    protected string m_strLanguage = "";
    protected Dictionary<string, LanguageModel> m_refAvailableLanguages;
    protected SpaceModel m_refStartUpSpace;
    protected string m_strDataSetsFile;
    /// <summary>
    /// Default presentation size used until a value is assigned or copied by FillPropertiesFrom.
    /// </summary>
    protected int m_nWidth = 1920;
    protected int m_nHeight = 1080;
    protected IFWKeyboardLanguage m_refKeyboardLanguage = IFWKeyboardLanguage.French;

    /// <summary>
    /// All start null, so the constructor's first assignment through each setter always passes
    /// validation and runs the matching Handle hook.
    /// </summary>
    protected IFWObservableCollectionEx<LayerModel> m_refLayers;
    protected IFWObservableCollectionEx<SpaceModel> m_refSpaces;
    protected IFWObservableCollectionEx<ResourceModel> m_refResources;
    protected IFWObservableCollectionEx<ContractModel> m_refContracts;
    protected IFWObservableCollectionEx<ExternalAssetModel> m_refExternalAssets;
    protected IFWObservableCollectionEx<ExternalConvertersModel> m_refConverters;
    protected SequenceModel m_refSequence;

    protected bool m_refShowLoadingIndicator = true;
    protected string m_refLoadingIndicatorStyle;
    protected bool m_refAllowRemoteControl;
    protected IFWObservableCollectionEx<RemotePresentationModel> m_refRemotePresentations;

    protected int m_refApiNumber = 17;

    protected DateTime? m_refLastModificationDate = null;
    protected string m_refSnapshotPath;

    protected Platform m_ePlatform = Platform.windows;

    protected IFWObservableCollectionEx<CMSModel> m_refCMSItems;
    protected bool m_refNavigateWithKeyboardEnabled;

    /// <summary>
    /// Set to true for the span of each MoveItem step that detaches and reattaches a visual, and
    /// back to false afterwards.
    /// </summary>
    protected bool m_bIgnoreModelUnreferencing;

    /// <summary>
    /// Rebuilt by UpdateInternalVisuals whenever Layers or Spaces raises CollectionChanged; it
    /// holds all layers followed by all spaces.
    /// </summary>
    protected List<VisualModel> m_lstInternalVisuals = new List<VisualModel>();

    /// <summary>
    /// Builds each child collection through its property setter so the Handle hooks subscribe the
    /// item handlers. VisualContext is assigned last because HandleVisualContextChanged iterates
    /// Spaces and Layers, and both must already exist.
    /// </summary>
    public PresentationModel()
    {
      m_refLoadingIndicatorStyle = null;

      Layers = new IFWObservableCollectionEx<LayerModel>();
      Spaces = new IFWObservableCollectionEx<SpaceModel>();
      Resources = new IFWObservableCollectionEx<ResourceModel>();
      Contracts = new IFWObservableCollectionEx<ContractModel>();
      Converters = new IFWObservableCollectionEx<ExternalConvertersModel>();
      ExternalAssets = new IFWObservableCollectionEx<ExternalAssetModel>();
      Sequence = new SequenceModel();
      RemotePresentations = new IFWObservableCollectionEx<RemotePresentationModel>();
      CMSItems = new IFWObservableCollectionEx<CMSModel>();
      VisualContext = new PresentationContext(this);
    }

    /// <summary>
    /// Any structural change to Layers rebuilds the internal visuals list from scratch.
    /// </summary>
    private void OnLayersCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      UpdateInternalVisuals();
    }

    /// <summary>
    /// The generic removal notification goes out first, and the visual context is cleared only
    /// afterwards, so handlers of that notification still see the item attached to this
    /// presentation.
    /// </summary>
    protected void OnLayersItemRemoved(object sender, IFWItemRemovedWithExtendedInfosEventArgs e)
    {
      NotifyItemRemovedFromCollection("Layers", e.Item, e.Position);

      if (e.Item is VisualModel)
      {
        (e.Item as VisualModel).VisualContext = null;
      }
    }

    /// <summary>
    /// The context is attached before the add notification, so observers of that notification see
    /// an item that already belongs to this presentation's visual context.
    /// </summary>
    protected void OnLayersItemAdded(object sender, IFWItemAddedWithExtendedInfosEventArgs e)
    {
      if (e.Item is VisualModel)
      {
        (e.Item as VisualModel).VisualContext = VisualContext;
      }

      NotifyItemAddedInCollection("Layers", e.Item, e.Position);
    }

    /// <summary>
    /// The listener learns about the removal before the generic notification and before the visual
    /// context is cleared.
    /// </summary>
    protected void OnSpacesItemRemoved(object sender, IFWItemRemovedWithExtendedInfosEventArgs e)
    {
      if (this.ModelListener != null)
      {
        (this.ModelListener as IPresentationModelListener).NotifySpaceRemoved(e.Item as SpaceModel);
      }

      NotifyItemRemovedFromCollection("Spaces", e.Item, e.Position);

      if (e.Item is VisualModel)
      {
        (e.Item as VisualModel).VisualContext = null;
      }
    }

    /// <summary>
    /// Order is context, then generic notification, then the listener call with the insertion
    /// position, so the listener sees a fully attached space.
    /// </summary>
    protected void OnSpacesItemAdded(object sender, IFWItemAddedWithExtendedInfosEventArgs e)
    {
      if (e.Item is VisualModel)
      {
        (e.Item as VisualModel).VisualContext = VisualContext;
      }

      NotifyItemAddedInCollection("Spaces", e.Item, e.Position);

      if (this.ModelListener != null)
      {
        (this.ModelListener as IPresentationModelListener).NotifySpaceAdded(e.Position, e.Item as SpaceModel);
      }
    }

    /// <summary>
    /// The listener is told first, then the generic notification is sent. Resources have no visual
    /// context to clear.
    /// </summary>
    protected void OnResourcesItemRemoved(object sender, IFWItemRemovedWithExtendedInfosEventArgs e)
    {
      if (this.ModelListener != null)
      {
        (this.ModelListener as IPresentationModelListener).NotifyResourceRemoved(e.Item as ResourceModel);
      }

      NotifyItemRemovedFromCollection("Resources", e.Item, e.Position);
    }

    /// <summary>
    /// The generic notification comes first, then the listener gets the position and the resource.
    /// </summary>
    protected void OnResourcesItemAdded(object sender, IFWItemAddedWithExtendedInfosEventArgs e)
    {
      NotifyItemAddedInCollection("Resources", e.Item, e.Position);

      if (this.ModelListener != null)
      {
        (this.ModelListener as IPresentationModelListener).NotifyResourceAdded(e.Position, e.Item as ResourceModel);
      }
    }

    /// <summary>
    /// Contracts, external assets, converters and remote presentations only forward generic add and
    /// remove notifications. Locator and naming work for them happens in OnCollectionModelItemAdded
    /// and OnCollectionModelItemRemoved.
    /// </summary>
    protected void OnContractsItemRemoved(object sender, IFWItemRemovedWithExtendedInfosEventArgs e)
    {
      NotifyItemRemovedFromCollection("Contracts", e.Item, e.Position);
    }

    protected void OnContractsItemAdded(object sender, IFWItemAddedWithExtendedInfosEventArgs e)
    {
      NotifyItemAddedInCollection("Contracts", e.Item, e.Position);
    }

    protected void OnExternalAssetsItemRemoved(object sender, IFWItemRemovedWithExtendedInfosEventArgs e)
    {
      NotifyItemRemovedFromCollection("ExternalAssets", e.Item, e.Position);
    }

    protected void OnExternalAssetsItemAdded(object sender, IFWItemAddedWithExtendedInfosEventArgs e)
    {
      NotifyItemAddedInCollection("ExternalAssets", e.Item, e.Position);
    }

    protected void OnConvertersItemRemoved(object sender, IFWItemRemovedWithExtendedInfosEventArgs e)
    {
      NotifyItemRemovedFromCollection("Converters", e.Item, e.Position);
    }

    protected void OnConvertersItemAdded(object sender, IFWItemAddedWithExtendedInfosEventArgs e)
    {
      NotifyItemAddedInCollection("Converters", e.Item, e.Position);
    }

    protected void OnRemotePresentationsItemRemoved(object sender, IFWItemRemovedWithExtendedInfosEventArgs e)
    {
      NotifyItemRemovedFromCollection("RemotePresentations", e.Item, e.Position);
    }

    protected void OnRemotePresentationsItemAdded(object sender, IFWItemAddedWithExtendedInfosEventArgs e)
    {
      NotifyItemAddedInCollection("RemotePresentations", e.Item, e.Position);
    }

    /// <summary>
    /// Spaces changes rebuild the same combined list as Layers changes.
    /// </summary>
    private void OnSpacesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      UpdateInternalVisuals();
    }

    /// <summary>
    /// Shared removal handler for every wired collection. A removed space loses its snapshot
    /// resource and its name subscription. Any AbstractModel has its services locator cleared, and
    /// items that are not AbstractModel are ignored.
    /// </summary>
    private void OnCollectionModelItemRemoved(object sender, IFWGenericEventArgs<object> e)
    {
      AbstractModel refModel = e.Param as AbstractModel;

      if (refModel is SpaceModel)
      {
        // Uses the space's current name, because strName is left at its default.
        RemoveSnapshotResource(refModel as SpaceModel);
        (refModel as SpaceModel).NameChanged -= OnSpaceModelNameChanged;
      }

      if (refModel != null)
      {
        refModel.ServicesLocator = null;
      }
    }

    /// <summary>
    /// Shared add handler for every wired collection. It gives the item this model's services
    /// locator and, when a naming service is registered, makes the item's name or key unique. A
    /// named model with an empty name is left as is, and a SequenceModel is skipped here because
    /// sequences are named through HandleSequenceChanged and OnModelCollectionItemAdded.
    /// </summary>
    private void OnCollectionModelItemAdded(object sender, IFWGenericEventArgs<object> e)
    {
      AbstractModel refModel = e.Param as AbstractModel;
      if (refModel != null)
      {
        refModel.ServicesLocator = ServicesLocator;

        if (ServicesLocator != null && ServicesLocator.HasService<IPlayerNamingService>())
        {
          // The resource-key branch below runs only when this named-model branch does not.
          if (refModel is INamedModel && !String.IsNullOrEmpty((refModel as INamedModel).Name) && !(refModel is SequenceModel))
          {
            INamedModel refNamedModel = refModel as INamedModel;
            refNamedModel.Name = ServicesLocator.Resolve<IPlayerNamingService>().GetUniqueModelName(refNamedModel, refNamedModel.Name);
          }
          else if (refModel is ResourceModel && !String.IsNullOrEmpty((refModel as ResourceModel).Key))
          {
            ResourceModel refResourceModel = refModel as ResourceModel;
            refResourceModel.Key = ServicesLocator.Resolve<IPlayerNamingService>().GetUniqueResourceModelKey(refResourceModel, refResourceModel.Key);
          }
        }

        // Spaces are watched for renames so the snapshot resource tied to their old name can be
        // dropped.
        if (refModel is SpaceModel)
        {
          (refModel as SpaceModel).NameChanged += OnSpaceModelNameChanged;
        }
      }
    }

    /// <summary>
    /// The snapshot path is derived from the space name, so a rename removes the resource computed
    /// from the old name.
    /// </summary>
    private void OnSpaceModelNameChanged(object sender, IFWPropertyChangedEventArgs<string> args)
    {
      if (sender is SpaceModel)
      {
        RemoveSnapshotResource(sender as SpaceModel, args.OldValue);
      }
    }

    /// <summary>
    /// Strips every forward and back slash, then compares names case-insensitively through ToLower
    /// and returns the first match, or null. For example, the argument "/Intro\" becomes "Intro"
    /// and matches a space named "intro". A null argument or a space with a null name throws.
    /// </summary>
    public SpaceModel GetSpaceByName(string strSpaceName)
    {
      strSpaceName = strSpaceName.Replace("/", "");
      strSpaceName = strSpaceName.Replace("\\", "");
      return (from item in this.Spaces
              where item.Name.ToLower() == strSpaceName.ToLower()
              select item).FirstOrDefault();
    }

    /// <summary>
    /// Searches each top-level contract and its nested contract-valued properties depth first, and
    /// returns the first exact, case-sensitive name match, or null.
    /// </summary>
    public ContractModel GetContractByName(string strContractName)
    {
      foreach (ContractModel refContract in this.Contracts)
      {
        ContractModel refResult;
        if ((refResult = GetContractByName(refContract, strContractName)) != null)
        {
          return refResult;
        }
      }
      return null;
    }

    /// <summary>
    /// Same depth-first walk as GetContractByName, but it compares Domain instead of Name.
    /// </summary>
    public ContractModel GetContractByDomain(string strContractDomain)
    {
      foreach (ContractModel refContract in this.Contracts)
      {
        ContractModel refResult;
        if ((refResult = GetContractByDomain(refContract, strContractDomain)) != null)
        {
          return refResult;
        }
      }
      return null;
    }

    /// <summary>
    /// Only top-level external assets are checked, by exact name; the helper overload does not
    /// descend into children.
    /// </summary>
    public ExternalAssetModel GetExternalAssetByName(string strExternalAssetName)
    {
      foreach (ExternalAssetModel refExternal in this.ExternalAssets)
      {
        ExternalAssetModel refResult;
        if ((refResult = GetExternalAssetByName(refExternal, strExternalAssetName)) != null)
        {
          return refResult;
        }
      }
      return null;
    }

    /// <summary>
    /// Returns the first converter with an exactly equal name, typed as ExternalAssetModel, or null
    /// when the collection is null or has no match.
    /// </summary>
    public ExternalAssetModel GetConverterByName(string strConverterName)
    {
      return Converters != null ? Converters.FirstOrDefault(model => (model.Name == strConverterName)) : null;
    }

    /// <summary>
    /// Delegates to the sequence, and returns null when no sequence is set.
    /// </summary>
    public SpaceSequenceItemModel GetSpaceSequenceItemFromSpaceModel(SpaceModel refSpaceModel)
    {
      return Sequence != null ? Sequence.GetSpaceSequenceItemFromSpaceModel(refSpaceModel) : null;
    }

    /// <summary>
    /// Returns the item's parent only when that parent is a SequenceModel; otherwise the as cast
    /// gives null. A null argument throws.
    /// </summary>
    public SequenceModel GetSequenceParentForSpaceSequenceItem(SequenceItemModel refSpaceSequenceItemModel)
    {
      return refSpaceSequenceItemModel.Parent as SequenceModel;
    }

    /// <summary>
    /// Considers only strict targetings and requires both the device name and the presentation name
    /// to be equal; ambiguous targetings are skipped even when a name would match.
    /// </summary>
    public RemotePresentationModel GetRemoteStrictPresentation(string strDeviceName, string strPresentationName)
    {
      foreach (RemotePresentationModel refRemotePresentation in this.RemotePresentations)
      {
        if (refRemotePresentation.RemotePresentationTargeting is RemotePresentationStrictTargetingModel)
        {
          RemotePresentationStrictTargetingModel refRemotePresentationStrictTargetingModel = refRemotePresentation.RemotePresentationTargeting as RemotePresentationStrictTargetingModel;
          if (refRemotePresentationStrictTargetingModel.DeviceName == strDeviceName && refRemotePresentationStrictTargetingModel.PresentationName == strPresentationName)
          {
            return refRemotePresentation;
          }
        }
      }
      return null;
    }

    /// <summary>
    /// Considers only ambiguous targetings, whose single name is compared exactly with the
    /// argument.
    /// </summary>
    public RemotePresentationModel GetRemoteAmbiguousPresentation(string strDeviceOrPresentationName)
    {
      foreach (RemotePresentationModel refRemotePresentation in this.RemotePresentations)
      {
        if (refRemotePresentation.RemotePresentationTargeting is RemotePresentationAmbiguousTargetingModel)
        {
          RemotePresentationAmbiguousTargetingModel refRemotePresentationAmbiguousTargetingModel = refRemotePresentation.RemotePresentationTargeting as RemotePresentationAmbiguousTargetingModel;
          if (refRemotePresentationAmbiguousTargetingModel.PresentationOrDeviceName == strDeviceOrPresentationName)
          {
            return refRemotePresentation;
          }
        }
      }
      return null;
    }

    /// <summary>
    /// Returns the first resource whose key equals the argument exactly, or null.
    /// </summary>
    public ResourceModel GetResourceByKey(string strResourceKey)
    {
      return (from item in this.Resources
              where item.Key == strResourceKey
              select item).FirstOrDefault();
    }

    /// <summary>
    /// Rebuilds the merged CMS resource list on every call, then returns the first exact key match.
    /// </summary>
    public CMSResourceModel GetCMSResourceByKey(string strCMSResourceKey)
    {
      return (from item in GetAllCMSResources()
              where item.Key == strCMSResourceKey
              select item).FirstOrDefault();
    }

    /// <summary>
    /// Concatenates the resources of each CMS item in order, skipping any resource already in the
    /// result according to Contains, so the first occurrence wins. The result is a new collection
    /// and is empty rather than null when there is nothing to collect.
    /// </summary>
    public IFWObservableCollectionEx<CMSResourceModel> GetAllCMSResources()
    {
      IFWObservableCollectionEx<CMSResourceModel> lstResult = new IFWObservableCollectionEx<CMSResourceModel>();
      if (CMSItems != null && CMSItems.Any())
      {
        foreach (CMSModel refCMSModel in CMSItems)
        {
          IFWObservableCollectionEx<CMSResourceModel> lstLocalResult = refCMSModel.GetAllCMSResources();
          if (lstLocalResult != null && lstLocalResult.Any())
          {
            foreach (CMSResourceModel refCMSResourceModel in lstLocalResult)
            {
              if (!lstResult.Contains(refCMSResourceModel))
              {
                lstResult.Add(refCMSResourceModel);
              }
            }
          }
        }
      }
      return lstResult;
    }

    /// <summary>
    /// For each CMS resource whose default value refers to a resource by name that is not yet
    /// resolved, it looks that key up in Resources. On a hit, it attaches the resource to the
    /// existing value, stores a clone of that value as the new default so the clone carries the
    /// link, and then detaches the original again. Names without a matching key stay unresolved.
    /// </summary>
    public void RefreshDefaultCMSResources()
    {
      foreach (CMSResourceModel refCMSResourceModel in GetAllCMSResources())
      {
        if (refCMSResourceModel.DefaultValue is ResourcePropertyValueModel)
        {
          ResourcePropertyValueModel refResourcePropertyValueModel = refCMSResourceModel.DefaultValue as ResourcePropertyValueModel;
          if (refResourcePropertyValueModel.Resource == null)
          {
            ResourceModel refResource = GetResourceByKey(refResourcePropertyValueModel.ResourceName);
            if (refResource != null)
            {
              refResourcePropertyValueModel.Resource = refResource;
              refCMSResourceModel.DefaultValue = refResourcePropertyValueModel.Clone(ServicesLocator) as PropertyValueModel;
              refResourcePropertyValueModel.Resource = null;
              refResourcePropertyValueModel = null;
            }
          }
        }
      }
    }

    /// <summary>
    /// Collects every visual named strName that is reachable from fromModel, appending into one
    /// shared list through recursion. It walks presentation layers and spaces, space layers, and
    /// collection providers, including data-source masters. A start node is itself tested only when
    /// it is an AssetModel; other nodes are tested by their parent before the recursive call.
    /// </summary>
    public List<VisualModel> GetVisualByName(VisualModel fromModel, string strName, List<VisualModel> lstResult = null)
    {
      if (lstResult == null)
      {
        lstResult = new List<VisualModel>();
      }

      if (fromModel is PresentationModel)
      {
        PresentationModel refPresentation = fromModel as PresentationModel;
        if (refPresentation.Layers != null)
        {
          // The loop variable is typed CollectionModel, so each layer is searched as a collection
          // whose providers hold its children.
          foreach (CollectionModel refLayer in refPresentation.Layers)
          {
            if (refLayer.Name == strName)
            {
              lstResult.Add(refLayer);
            }

            GetVisualByName(refLayer, strName, lstResult);
          }
        }
        if (refPresentation.Spaces != null)
        {
          foreach (SpaceModel refSpace in refPresentation.Spaces)
          {
            if (refSpace.Name == strName)
            {
              lstResult.Add(refSpace);
            }

            GetVisualByName(refSpace, strName, lstResult);
          }
        }
      }
      else if (fromModel is SpaceModel)
      {
        SpaceModel refSpace = fromModel as SpaceModel;
        if (refSpace.Layers != null)
        {
          foreach (CollectionModel refLayer in refSpace.Layers)
          {
            if (refLayer.Name == strName)
            {
              lstResult.Add(refLayer);
            }

            GetVisualByName(refLayer, strName, lstResult);
          }
        }
      }
      else if (fromModel is CollectionModel)
      {
        CollectionModel refCollection = fromModel as CollectionModel;
        if (refCollection.Providers != null)
        {
          foreach (CollectionItemProviderModel refProvider in refCollection.Providers)
          {
            if (refProvider is VisualCollectionItemProviderModel)
            {
              if ((refProvider as VisualCollectionItemProviderModel).Visual.Name == strName)
              {
                lstResult.Add((refProvider as VisualCollectionItemProviderModel).Visual);
              }

              // A visual that is itself a collection is searched recursively; its matches are
              // appended into the same list passed down.
              if ((refProvider as VisualCollectionItemProviderModel).Visual is CollectionModel)
              {
                lstResult.Concat(GetVisualByName((refProvider as VisualCollectionItemProviderModel).Visual, strName, lstResult));
              }
            }

            if (refProvider is DataSourceCollectionItemProviderModel)
            {
              if ((refProvider as DataSourceCollectionItemProviderModel).Master is VisualPropertyValueModel)
              {
                // Only a master that is a VisualPropertyValueModel is looked into; its composite is
                // a visual, and the lookup descends into it like a normal child.
                VisualModel refMaster = ((refProvider as DataSourceCollectionItemProviderModel).Master as VisualPropertyValueModel).Composite;
                if (refMaster.Name == strName)
                {
                  lstResult.Add(refMaster);
                }

                if (refMaster is CollectionModel)
                {
                  lstResult.Concat(GetVisualByName(refMaster, strName, lstResult));
                }
              }
            }
          }
        }
      }
      else if (fromModel is AssetModel)
      {
        // An asset has no children, so only its own name is tested.
        if (fromModel.Name == strName)
          lstResult.Add(fromModel);
      }
      return lstResult;
    }

    /// <summary>
    /// Gathers every AssetModel reached through layers, spaces and visual providers, in depth-first
    /// order, into a shared list. Data-source providers are not descended, and the start node is
    /// added only when it is an asset itself.
    /// </summary>
    public List<AssetModel> GetAssets(VisualModel fromModel, List<AssetModel> lstResult = null)
    {
      if (lstResult == null)
      {
        lstResult = new List<AssetModel>();
      }

      if (fromModel is PresentationModel)
      {
        PresentationModel refPresentation = fromModel as PresentationModel;
        if (refPresentation.Layers != null)
        {
          foreach (CollectionModel refLayer in refPresentation.Layers)
          {
            GetAssets(refLayer, lstResult);
          }
        }
        if (refPresentation.Spaces != null)
        {
          foreach (SpaceModel refSpace in refPresentation.Spaces)
          {
            GetAssets(refSpace, lstResult);
          }
        }
      }
      else if (fromModel is SpaceModel)
      {
        SpaceModel refSpace = fromModel as SpaceModel;
        if (refSpace.Layers != null)
        {
          foreach (CollectionModel refLayer in refSpace.Layers)
          {
            GetAssets(refLayer, lstResult);
          }
        }
      }
      else if (fromModel is CollectionModel)
      {
        CollectionModel refCollection = fromModel as CollectionModel;
        if (refCollection.Providers != null)
        {
          foreach (CollectionItemProviderModel refProvider in refCollection.Providers)
          {
            if (refProvider is VisualCollectionItemProviderModel)
            {
              if ((refProvider as VisualCollectionItemProviderModel).Visual != null)
              {
                GetAssets((refProvider as VisualCollectionItemProviderModel).Visual, lstResult);
              }
            }
          }
        }
      }
      else if (fromModel is AssetModel)
      {
        lstResult.Add(fromModel as AssetModel);
      }
      return lstResult;
    }

    /// <summary>
    /// Collects collections in post-order, children before their container. For example, a
    /// presentation whose layer L holds collection C yields [C, L]. Data-source providers are not
    /// descended.
    /// </summary>
    public List<CollectionModel> GetCollections(VisualModel fromModel, List<CollectionModel> lstResult = null)
    {
      if (lstResult == null)
      {
        lstResult = new List<CollectionModel>();
      }

      if (fromModel is PresentationModel)
      {
        PresentationModel refPresentation = fromModel as PresentationModel;
        if (refPresentation.Layers != null)
        {
          foreach (CollectionModel refLayer in refPresentation.Layers)
          {
            GetCollections(refLayer, lstResult);
          }
        }
        if (refPresentation.Spaces != null)
        {
          foreach (SpaceModel refSpace in refPresentation.Spaces)
          {
            GetCollections(refSpace, lstResult);
          }
        }
      }
      else if (fromModel is SpaceModel)
      {
        SpaceModel refSpace = fromModel as SpaceModel;
        if (refSpace.Layers != null)
        {
          foreach (CollectionModel refLayer in refSpace.Layers)
          {
            GetCollections(refLayer, lstResult);
          }
        }
      }
      else if (fromModel is CollectionModel)
      {
        CollectionModel refCollection = fromModel as CollectionModel;
        if (refCollection.Providers != null)
        {
          foreach (CollectionItemProviderModel refProvider in refCollection.Providers)
          {
            if (refProvider is VisualCollectionItemProviderModel)
            {
              if ((refProvider as VisualCollectionItemProviderModel).Visual != null)
              {
                GetCollections((refProvider as VisualCollectionItemProviderModel).Visual, lstResult);
              }
            }
          }
        }
        lstResult.Add(refCollection);
      }
      return lstResult;
    }

    /// <summary>
    /// When the model being unreferenced is the current start-up space, StartUpSpace is cleared
    /// before the base handling runs.
    /// </summary>
    protected override void UnreferenceModel(AbstractModel refModel)
    {
      if (refModel != null && refModel == StartUpSpace)
      {
        UnreferenceStartUpSpaceModel();
      }

      base.UnreferenceModel(refModel);
    }

    /// <summary>
    /// Setting null goes through the setter, so HandleStartUpSpaceChanged removes this model from
    /// the old space's referencers.
    /// </summary>
    protected virtual void UnreferenceStartUpSpaceModel()
    {
      StartUpSpace = null;
    }

    /// <summary>
    /// The Validate hooks from here on all accept a change only when the == operator says the
    /// values differ. For strings that means a content comparison, and overrides can add further
    /// rules.
    /// </summary>
    protected virtual bool ValidateDataPathChange(string refOldValue, string refRequestedValue)
    {
      return (refOldValue != refRequestedValue);
    }

    protected virtual bool ValidateLanguageChange(string refOldValue, string refRequestedValue)
    {
      return (refOldValue != refRequestedValue);
    }

    protected virtual bool ValidateWidthChange(int refOldValue, int refRequestedValue)
    {
      return (refOldValue != refRequestedValue);
    }

    protected virtual bool ValidateHeightChange(int refOldValue, int refRequestedValue)
    {
      return (refOldValue != refRequestedValue);
    }

    protected virtual bool ValidateStartUpSpaceChange(SpaceModel refOldValue, SpaceModel refRequestedValue)
    {
      return (refOldValue != refRequestedValue);
    }

    protected virtual bool ValidateDataSetsFileChange(string refOldValue, string refRequestedValue)
    {
      return (refOldValue != refRequestedValue);
    }

    protected virtual bool ValidateLayersChange(IFWObservableCollectionEx<LayerModel> refOldValue, IFWObservableCollectionEx<LayerModel> refRequestedValue)
    {
      return (refOldValue != refRequestedValue);
    }

    protected virtual bool ValidateSpacesChange(IFWObservableCollectionEx<SpaceModel> refOldValue, IFWObservableCollectionEx<SpaceModel> refRequestedValue)
    {
      return (refOldValue != refRequestedValue);
    }

    protected virtual bool ValidateResourcesChange(IFWObservableCollectionEx<ResourceModel> refOldValue, IFWObservableCollectionEx<ResourceModel> refRequestedValue)
    {
      return (refOldValue != refRequestedValue);
    }

    protected virtual bool ValidateContractsChange(IFWObservableCollectionEx<ContractModel> refOldValue, IFWObservableCollectionEx<ContractModel> refRequestedValue)
    {
      return (refOldValue != refRequestedValue);
    }

    protected virtual bool ValidateExternalAssetsChange(IFWObservableCollectionEx<ExternalAssetModel> refOldValue, IFWObservableCollectionEx<ExternalAssetModel> refRequestedValue)
    {
      return (refOldValue != refRequestedValue);
    }

    protected virtual bool ValidateRemotePresentationsChange(IFWObservableCollectionEx<RemotePresentationModel> refOldValue, IFWObservableCollectionEx<RemotePresentationModel> refRequestedValue)
    {
      return (refOldValue != refRequestedValue);
    }

    protected virtual bool ValidateSequenceChange(SequenceModel refOldValue, SequenceModel refRequestedValue)
    {
      return (refOldValue != refRequestedValue);
    }

    protected virtual bool ValidateAvailableLanguagesChange(Dictionary<string, LanguageModel> refOldValue, Dictionary<string, LanguageModel> refRequestedValue)
    {
      return (refOldValue != refRequestedValue);
    }

    protected virtual bool ValidatePlatformChange(Platform refOldValue, Platform refRequestedValue)
    {
      return (refOldValue != refRequestedValue);
    }

    protected virtual bool ValidateCMSItemsChange(IFWObservableCollectionEx<CMSModel> refOldValue, IFWObservableCollectionEx<CMSModel> refRequestedValue)
    {
      return (refOldValue != refRequestedValue);
    }

    /// <summary>
    /// Copies DataPath into the runtime service when one is registered. OnServicesLocatorChanged
    /// does the same for a locator attached later.
    /// </summary>
    protected virtual void HandleDataPathChanged(string refOldValue, string refNewValue)
    {
      if (this.ServicesLocator != null && this.ServicesLocator.HasService<IIFWRuntimeService>())
      {
        this.ServicesLocator.Resolve<IIFWRuntimeService>().RuntimeDataPath = DataPath;
      }
    }

    protected virtual void HandleLanguageChanged(string refOldValue, string refNewValue)
    {
    }

    /// <summary>
    /// Forwards to the listener, which must implement IPresentationModelListener.
    /// </summary>
    protected virtual void HandleWidthChanged(int refOldValue, int refNewValue)
    {
      if (this.ModelListener != null)
      {
        (this.ModelListener as IPresentationModelListener).NotifyWidthChanged(refOldValue, refNewValue);
      }
    }

    protected virtual void HandleHeightChanged(int refOldValue, int refNewValue)
    {
      if (this.ModelListener != null)
      {
        (this.ModelListener as IPresentationModelListener).NotifyHeightChanged(refOldValue, refNewValue);
      }
    }

    /// <summary>
    /// Keeps this model registered as referencer on the current start-up space only. For example,
    /// switching from space A to space B removes the registration from A and adds it to B, and
    /// assigning null only removes it.
    /// </summary>
    protected virtual void HandleStartUpSpaceChanged(SpaceModel refOldValue, SpaceModel refNewValue)
    {
      if (refOldValue != null)
      {
        refOldValue.RemoveReferencer(this);
      }
      if (refNewValue != null)
      {
        refNewValue.AddReferencer(this);
      }
    }

    protected virtual void HandleDataSetsFileChanged(string refOldValue, string refNewValue)
    {
    }

    /// <summary>
    /// The old collection's items lose their visual context and all five handlers are unhooked from
    /// it. The new collection is hooked, and its existing items get this model's context. Items
    /// already present in the new collection do not pass through OnCollectionModelItemAdded, so
    /// they get no locator or naming here.
    /// </summary>
    protected virtual void HandleLayersChanged(IFWObservableCollectionEx<LayerModel> refOldValue, IFWObservableCollectionEx<LayerModel> refNewValue)
    {
      if (refOldValue != null)
      {
        foreach (LayerModel refLayerModel in refOldValue)
        {
          refLayerModel.VisualContext = null;
        }

        refOldValue.CollectionChanged -= OnLayersCollectionChanged;
        refOldValue.ItemAdded -= OnCollectionModelItemAdded;
        refOldValue.ItemRemoved -= OnCollectionModelItemRemoved;
        refOldValue.ItemRemovedWithExtendedInfos -= OnLayersItemRemoved;
        refOldValue.ItemAddedWithExtendedInfos -= OnLayersItemAdded;
      }
      if (refNewValue != null)
      {
        refNewValue.CollectionChanged += OnLayersCollectionChanged;
        refNewValue.ItemAdded += OnCollectionModelItemAdded;
        refNewValue.ItemRemoved += OnCollectionModelItemRemoved;
        refNewValue.ItemRemovedWithExtendedInfos += OnLayersItemRemoved;
        refNewValue.ItemAddedWithExtendedInfos += OnLayersItemAdded;

        foreach (LayerModel refLayerModel in refNewValue)
        {
          refLayerModel.VisualContext = VisualContext;
        }
      }
    }

    /// <summary>
    /// Same rewiring as HandleLayersChanged, applied to spaces and their add and remove handlers.
    /// </summary>
    protected virtual void HandleSpacesChanged(IFWObservableCollectionEx<SpaceModel> refOldValue, IFWObservableCollectionEx<SpaceModel> refNewValue)
    {
      if (refOldValue != null)
      {
        foreach (SpaceModel refLayerModel in refOldValue)
        {
          refLayerModel.VisualContext = null;
        }

        refOldValue.CollectionChanged -= OnSpacesCollectionChanged;
        refOldValue.ItemAdded -= OnCollectionModelItemAdded;
        refOldValue.ItemRemoved -= OnCollectionModelItemRemoved;
        refOldValue.ItemRemovedWithExtendedInfos -= OnSpacesItemRemoved;
        refOldValue.ItemAddedWithExtendedInfos -= OnSpacesItemAdded;
      }
      if (refNewValue != null)
      {
        refNewValue.CollectionChanged += OnSpacesCollectionChanged;
        refNewValue.ItemAdded += OnCollectionModelItemAdded;
        refNewValue.ItemRemoved += OnCollectionModelItemRemoved;
        refNewValue.ItemRemovedWithExtendedInfos += OnSpacesItemRemoved;
        refNewValue.ItemAddedWithExtendedInfos += OnSpacesItemAdded;

        foreach (SpaceModel refLayerModel in refNewValue)
        {
          refLayerModel.VisualContext = VisualContext;
        }
      }
    }

    /// <summary>
    /// Resources carry no visual context and no CollectionChanged subscription; only the four item
    /// handlers are moved from the old collection to the new one.
    /// </summary>
    protected virtual void HandleResourcesChanged(IFWObservableCollectionEx<ResourceModel> refOldValue, IFWObservableCollectionEx<ResourceModel> refNewValue)
    {
      if (refOldValue != null)
      {
        refOldValue.ItemAdded -= OnCollectionModelItemAdded;
        refOldValue.ItemRemoved -= OnCollectionModelItemRemoved;
        refOldValue.ItemRemovedWithExtendedInfos -= OnResourcesItemRemoved;
        refOldValue.ItemAddedWithExtendedInfos -= OnResourcesItemAdded;
      }
      if (refNewValue != null)
      {
        refNewValue.ItemAdded += OnCollectionModelItemAdded;
        refNewValue.ItemRemoved += OnCollectionModelItemRemoved;
        refNewValue.ItemRemovedWithExtendedInfos += OnResourcesItemRemoved;
        refNewValue.ItemAddedWithExtendedInfos += OnResourcesItemAdded;
      }
    }

    /// <summary>
    /// Moves the shared add and remove handlers and the contract-specific notification handlers
    /// from the old collection to the new one.
    /// </summary>
    protected virtual void HandleContractsChanged(IFWObservableCollectionEx<ContractModel> refOldValue, IFWObservableCollectionEx<ContractModel> refNewValue)
    {
      if (refOldValue != null)
      {
        refOldValue.ItemAdded -= OnCollectionModelItemAdded;
        refOldValue.ItemRemoved -= OnCollectionModelItemRemoved;
        refOldValue.ItemRemovedWithExtendedInfos -= OnContractsItemRemoved;
        refOldValue.ItemAddedWithExtendedInfos -= OnContractsItemAdded;
      }
      if (refNewValue != null)
      {
        refNewValue.ItemAdded += OnCollectionModelItemAdded;
        refNewValue.ItemRemoved += OnCollectionModelItemRemoved;
        refNewValue.ItemRemovedWithExtendedInfos += OnContractsItemRemoved;
        refNewValue.ItemAddedWithExtendedInfos += OnContractsItemAdded;
      }
    }

    /// <summary>
    /// Moves the shared and the external-asset-specific handlers from the old collection to the new
    /// one.
    /// </summary>
    protected virtual void HandleExternalAssetsChanged(IFWObservableCollectionEx<ExternalAssetModel> refOldValue, IFWObservableCollectionEx<ExternalAssetModel> refNewValue)
    {
      if (refOldValue != null)
      {
        refOldValue.ItemAdded -= OnCollectionModelItemAdded;
        refOldValue.ItemRemoved -= OnCollectionModelItemRemoved;
        refOldValue.ItemRemovedWithExtendedInfos -= OnExternalAssetsItemRemoved;
        refOldValue.ItemAddedWithExtendedInfos -= OnExternalAssetsItemAdded;
      }
      if (refNewValue != null)
      {
        refNewValue.ItemAdded += OnCollectionModelItemAdded;
        refNewValue.ItemRemoved += OnCollectionModelItemRemoved;
        refNewValue.ItemRemovedWithExtendedInfos += OnExternalAssetsItemRemoved;
        refNewValue.ItemAddedWithExtendedInfos += OnExternalAssetsItemAdded;
      }
    }

    /// <summary>
    /// Moves the shared and the converter-specific handlers from the old collection to the new one.
    /// </summary>
    protected virtual void HandleConvertersChanged(IFWObservableCollectionEx<ExternalConvertersModel> refOldValue, IFWObservableCollectionEx<ExternalConvertersModel> refNewValue)
    {
      if (refOldValue != null)
      {
        refOldValue.ItemAdded -= OnCollectionModelItemAdded;
        refOldValue.ItemRemoved -= OnCollectionModelItemRemoved;
        refOldValue.ItemRemovedWithExtendedInfos -= OnConvertersItemRemoved;
        refOldValue.ItemAddedWithExtendedInfos -= OnConvertersItemAdded;
      }
      if (refNewValue != null)
      {
        refNewValue.ItemAdded += OnCollectionModelItemAdded;
        refNewValue.ItemRemoved += OnCollectionModelItemRemoved;
        refNewValue.ItemRemovedWithExtendedInfos += OnConvertersItemRemoved;
        refNewValue.ItemAddedWithExtendedInfos += OnConvertersItemAdded;
      }
    }

    /// <summary>
    /// Moves the shared and the remote-presentation-specific handlers from the old collection to
    /// the new one.
    /// </summary>
    protected virtual void HandleRemotePresentationsChanged(IFWObservableCollectionEx<RemotePresentationModel> refOldValue, IFWObservableCollectionEx<RemotePresentationModel> refNewValue)
    {
      if (refOldValue != null)
      {
        refOldValue.ItemAdded -= OnCollectionModelItemAdded;
        refOldValue.ItemRemoved -= OnCollectionModelItemRemoved;
        refOldValue.ItemRemovedWithExtendedInfos -= OnRemotePresentationsItemRemoved;
        refOldValue.ItemAddedWithExtendedInfos -= OnRemotePresentationsItemAdded;
      }
      if (refNewValue != null)
      {
        refNewValue.ItemAdded += OnCollectionModelItemAdded;
        refNewValue.ItemRemoved += OnCollectionModelItemRemoved;
        refNewValue.ItemRemovedWithExtendedInfos += OnRemotePresentationsItemRemoved;
        refNewValue.ItemAddedWithExtendedInfos += OnRemotePresentationsItemAdded;
      }
    }

    /// <summary>
    /// The old sequence stops reporting nested additions. The new sequence gets this model's
    /// locator, is hooked for nested additions and, when a naming service is registered, has its
    /// whole tree renamed once.
    /// </summary>
    protected virtual void HandleSequenceChanged(SequenceModel refOldValue, SequenceModel refNewValue)
    {
      if (refOldValue != null)
      {
        refOldValue.ModelCollectionItemAdded -= OnModelCollectionItemAdded;
        refOldValue.ServicesLocator = ServicesLocator;
      }
      if (refNewValue != null)
      {
        refNewValue.ServicesLocator = ServicesLocator;
        refNewValue.ModelCollectionItemAdded += OnModelCollectionItemAdded;

        if (this.ServicesLocator != null && this.ServicesLocator.HasService<IPlayerNamingService>())
        {
          this.ServicesLocator.Resolve<IPlayerNamingService>().RenameSequenceTree(refNewValue);
        }
      }
    }

    protected virtual void HandleAvailableLanguagesChanged(Dictionary<string, LanguageModel> refOldValue, Dictionary<string, LanguageModel> refNewValue)
    {
    }

    /// <summary>
    /// Forwards to the listener, which must implement IPresentationModelListener.
    /// </summary>
    protected virtual void HandlePlatformChanged(Platform refOldValue, Platform refNewValue)
    {
      if (this.ModelListener != null)
      {
        (this.ModelListener as IPresentationModelListener).NotifyPlatformChanged(refOldValue, refNewValue);
      }
    }

    protected virtual void HandleCMSItemsChanged(IFWObservableCollectionEx<CMSModel> refOldValue, IFWObservableCollectionEx<CMSModel> refNewValue)
    {
    }

    /// <summary>
    /// Only SequenceModel items added somewhere in the sequence tree trigger recursive naming.
    /// Other items are left to the naming done elsewhere.
    /// </summary>
    private void OnModelCollectionItemAdded(IFWTreeViewModel refSource, ModelCollectionItemAddedEventArgs refArgs)
    {
      if (this.ServicesLocator != null && this.ServicesLocator.HasService<IPlayerNamingService>() && refArgs.ItemAdded is SequenceModel)
      {
        this.ServicesLocator.Resolve<IPlayerNamingService>().PerformNamingRecursivelyFromSequence(refArgs.ItemAdded as SequenceModel);
      }
    }

    /// <summary>
    /// Depth-first search that tests the contract itself first, then recurses into each property
    /// whose value holds a nested contract, and returns the first exact name match. The contract
    /// and its Properties must be non-null.
    /// </summary>
    protected ContractModel GetContractByName(ContractModel refContract, string strContractName)
    {
      if (refContract.Name == strContractName)
      {
        return refContract;
      }
      foreach (PropertyModel refProperty in refContract.Properties)
      {
        if (refProperty.Value is ContractPropertyValueModel)
        {
          ContractModel refSubContract = (refProperty.Value as ContractPropertyValueModel).Composite;
          ContractModel refResult;
          if ((refResult = GetContractByName(refSubContract, strContractName)) != null)
          {
            return refResult;
          }
        }
      }
      return null;
    }

    /// <summary>
    /// Same walk as the name search, but it compares Domain.
    /// </summary>
    protected ContractModel GetContractByDomain(ContractModel refContract, string strContractDomain)
    {
      if (refContract.Domain == strContractDomain)
      {
        return refContract;
      }
      foreach (PropertyModel refProperty in refContract.Properties)
      {
        if (refProperty.Value is ContractPropertyValueModel)
        {
          ContractModel refSubContract = (refProperty.Value as ContractPropertyValueModel).Composite;
          ContractModel refResult;
          if ((refResult = GetContractByDomain(refSubContract, strContractDomain)) != null)
          {
            return refResult;
          }
        }
      }
      return null;
    }

    /// <summary>
    /// Checks only the given asset; there is no recursion into children.
    /// </summary>
    protected ExternalAssetModel GetExternalAssetByName(ExternalAssetModel refExternalAsset, string strExternalAssetName)
    {
      return refExternalAsset.Name == strExternalAssetName ? refExternalAsset : null;
    }

    /// <summary>
    /// Replaces the list with a new instance on each call rather than clearing it, so a previously
    /// obtained reference keeps its old contents. Layers are added before spaces.
    /// </summary>
    protected void UpdateInternalVisuals()
    {
      m_lstInternalVisuals = new List<VisualModel>();
      if (Layers != null)
      {
        m_lstInternalVisuals.AddRange(Layers);
      }
      if (Spaces != null)
      {
        m_lstInternalVisuals.AddRange(Spaces);
      }
    }

    /// <summary>
    /// The resource manager service is removed from the old locator before base handling runs.
    /// After base handling, the new locator gets the data path, is told that this is the current
    /// presentation for naming, and gets a PlayerResourceModelManagerService bound to this model,
    /// but only when none is registered yet.
    /// </summary>
    protected override void OnServicesLocatorChanged(IIFWServicesLocator oldServicesLocator, IIFWServicesLocator newServicesLocator)
    {
      if (oldServicesLocator != null)
      {
        oldServicesLocator.Remove<IIFWResourceModelManagerService>();
      }

      base.OnServicesLocatorChanged(oldServicesLocator, newServicesLocator);

      if (newServicesLocator != null)
      {
        if (newServicesLocator.HasService<IIFWRuntimeService>())
        {
          newServicesLocator.Resolve<IIFWRuntimeService>().RuntimeDataPath = DataPath;
        }
        if (newServicesLocator.HasService<IPlayerNamingService>())
        {
          newServicesLocator.Resolve<IPlayerNamingService>().CurrentPresentationModel = this;
        }
        if (!newServicesLocator.HasService<IIFWResourceModelManagerService>())
        {
          newServicesLocator.Add<IIFWResourceModelManagerService>(new PlayerResourceModelManagerService(this));
        }
      }
    }

    /// <summary>
    /// Pushes the new context to every space and layer after base handling. Both collections must
    /// be non-null, which the constructor ensures by creating them before VisualContext is set.
    /// </summary>
    protected override void HandleVisualContextChanged(VisualContext refOldValue, VisualContext refNewValue)
    {
      base.HandleVisualContextChanged(refOldValue, refNewValue);

      foreach (SpaceModel refSpaceModel in Spaces)
      {
        refSpaceModel.VisualContext = refNewValue;
      }
      foreach (LayerModel refLayerModel in Layers)
      {
        refLayerModel.VisualContext = refNewValue;
      }
    }

    /// <summary>
    /// After the base copy, it assigns scalars through their setters, so the usual validation,
    /// hooks and events run. Every collection is then replaced by a new one filled with clones.
    /// AvailableLanguages, AllowRemoteControl, ApiNumber, Platform and SnapshotPath are not copied
    /// and keep this instance's values.
    /// </summary>
    protected override void FillPropertiesFrom(object refObj, IIFWServicesLocator refServicesLocator)
    {
      base.FillPropertiesFrom(refObj, refServicesLocator);

      if (refObj is PresentationModel)
      {
        PresentationModel refPresentation = refObj as PresentationModel;

        Id = refPresentation.Id;

        OriginalId = refPresentation.OriginalId;
        LastModificationDate = refPresentation.LastModificationDate;
        DataPath = refPresentation.DataPath;
        Language = refPresentation.Language;
        DataSetsFile = refPresentation.DataSetsFile;

        Width = refPresentation.Width;
        Height = refPresentation.Height;
        KeyboardLanguage = refPresentation.KeyboardLanguage;
        ShowLoadingIndicator = refPresentation.ShowLoadingIndicator;
        LoadingIndicatorStyle = refPresentation.LoadingIndicatorStyle;
        NavigateWithKeyboardEnabled = refPresentation.NavigateWithKeyboardEnabled;

        // The new empty collection is assigned before items are added, so each cloned layer passes
        // through the add handlers and receives the locator, naming and visual context.
        Layers = new IFWObservableCollectionEx<LayerModel>();
        if (refPresentation.Layers != null)
        {
          foreach (LayerModel refLayerModel in refPresentation.Layers)
          {
            Layers.Add(refLayerModel.Clone(refServicesLocator) as LayerModel);
          }
        }

        Spaces = new IFWObservableCollectionEx<SpaceModel>();
        if (refPresentation.Spaces != null)
        {
          foreach (SpaceModel refSpaceModel in refPresentation.Spaces)
          {
            Spaces.Add(refSpaceModel.Clone(refServicesLocator) as SpaceModel);
          }
        }

        Resources = new IFWObservableCollectionEx<ResourceModel>();
        if (refPresentation.Resources != null)
        {
          foreach (ResourceModel refResourceModel in refPresentation.Resources)
          {
            Resources.Add(refResourceModel.Clone(refServicesLocator) as ResourceModel);
          }
        }

        Contracts = new IFWObservableCollectionEx<ContractModel>();
        if (refPresentation.Contracts != null)
        {
          foreach (ContractModel refContractModel in refPresentation.Contracts)
          {
            Contracts.Add(refContractModel.Clone(refServicesLocator) as ContractModel);
          }
        }

        Converters = new IFWObservableCollectionEx<ExternalConvertersModel>();
        if (refPresentation.Converters != null)
        {
          foreach (ExternalConvertersModel refExternalConvertersModel in refPresentation.Converters)
          {
            Converters.Add(refExternalConvertersModel.Clone(refServicesLocator) as ExternalConvertersModel);
          }
        }

        ExternalAssets = new IFWObservableCollectionEx<ExternalAssetModel>();
        if (refPresentation.ExternalAssets != null)
        {
          foreach (ExternalAssetModel refExternalAssetModel in refPresentation.ExternalAssets)
          {
            ExternalAssets.Add(refExternalAssetModel.Clone(refServicesLocator) as ExternalAssetModel);
          }
        }

        RemotePresentations = new IFWObservableCollectionEx<RemotePresentationModel>();
        if (refPresentation.RemotePresentations != null)
        {
          foreach (RemotePresentationModel refRemotePresentationModel in refPresentation.RemotePresentations)
          {
            RemotePresentations.Add(refRemotePresentationModel.Clone(refServicesLocator) as RemotePresentationModel);
          }
        }

        // Cleared first so that a source without a sequence leaves this model without one too.
        Sequence = null;
        if (refPresentation.Sequence != null)
        {
          Sequence = refPresentation.Sequence.Clone(refServicesLocator) as SequenceModel;
        }

        // Resolved by name among the spaces just cloned, so the copy points to its own space and
        // not to the source's. This must run after Spaces is filled, and it yields null when no
        // cloned space has that name.
        StartUpSpace = null;
        if (refPresentation.StartUpSpace != null)
        {
          StartUpSpace = GetSpaceByName(refPresentation.StartUpSpace.Name);
        }

        CMSItems = new IFWObservableCollectionEx<CMSModel>();
        if (refPresentation.CMSItems != null)
        {
          foreach (CMSModel refCMSModel in refPresentation.CMSItems)
          {
            CMSItems.Add(refCMSModel.Clone(refServicesLocator) as CMSModel);
          }
        }
      }
    }

    /// <summary>
    /// Creates an empty model and registers a PresentationModelService for it on the given locator.
    /// It fills the copy from this model, records the source-to-clone mapping, and calls
    /// UpdateLinks on the clone. It then sets up a styles service when the clone's locator has
    /// none, loading styles from the default directory, when there is one, and from the clone
    /// itself.
    /// </summary>
    public override object Clone(IIFWServicesLocator refServicesLocator = null)
    {
      PresentationModel refClone = new PresentationModel();

      if (refServicesLocator != null)
      {
        refServicesLocator.Add<IPresentationModelService>(new PresentationModelService() { PresentationModel = refClone });
      }

      refClone.FillPropertiesFrom(this, refServicesLocator);

      if (refClone.ServicesLocator != null && refClone.ServicesLocator.HasService<IPresentationModelService>())
      {
        refClone.ServicesLocator.Resolve<IPresentationModelService>().RegisterClonedModel(this, refClone);
      }

      if (refClone != null)
      {
        refClone.UpdateLinks(refClone);
      }

      if ((refClone.ServicesLocator != null) && !refClone.ServicesLocator.HasService<IExperienceStylesService>())
      {
        refClone.ServicesLocator.Add<IExperienceStylesService>(new ExperienceStylesService());
        string strStylesDirectory = refClone.ServicesLocator.Resolve<IExperienceStylesService>().GetDefaultStylesDirectory();
        if (strStylesDirectory != null)
        {
          refClone.ServicesLocator.Resolve<IExperienceStylesService>().LoadStyles(strStylesDirectory);
        }
        refClone.ServicesLocator.Resolve<IExperienceStylesService>().LoadStyles(refClone);
      }

      return refClone;
    }

    /// <summary>
    /// The layer is unreferenced before removal, so referencers drop it while it is still in the
    /// collection; the removal handlers then run.
    /// </summary>
    public void RemoveLayer(LayerModel refLayerModel)
    {
      refLayerModel.RequestUnreferenceModel(null);
      Layers.Remove(refLayerModel);
    }

    /// <summary>
    /// Same order as RemoveLayer: unreference first, then remove from Spaces, which also drops the
    /// space's snapshot resource.
    /// </summary>
    public void RemoveSpace(SpaceModel refSpaceModel)
    {
      refSpaceModel.RequestUnreferenceModel(null);
      Spaces.Remove(refSpaceModel);
    }

    /// <summary>
    /// Uses strKey, or a new GUID string when it is empty, and adds a font resource only if no
    /// existing resource has that key; otherwise it returns null. For example, two calls with key
    /// "k1" give a resource, then null. The add handlers can still replace the key through the
    /// naming service.
    /// </summary>
    public ResourceModel AddFontResource(string strFontName, string strKey = "")
    {
      string hashedValue = String.IsNullOrEmpty(strKey) ? Guid.NewGuid().ToString() : strKey;

      if (Resources.Where(resource => resource.Key == hashedValue).ToList().Count == 0)
      {
        ResourceModel refNewResource = new ResourceModel();
        refNewResource.Key = hashedValue;
        refNewResource.Type = "font";
        refNewResource.DefaultValue = new ValuePropertyValueModel { ExplicitValue = strFontName };
        Resources.Add(refNewResource);
        return refNewResource;
      }

      return null;
    }

    /// <summary>
    /// Same as AddFontResource, but it creates a resource of type "style" holding the style name.
    /// </summary>
    public ResourceModel AddStyleResource(string strStyleName, string strKey = "")
    {
      string hashedValue = String.IsNullOrEmpty(strKey) ? Guid.NewGuid().ToString() : strKey;
      if (Resources.Where(resource => resource.Key == hashedValue).ToList().Count == 0)
      {
        ResourceModel refNewResource = new ResourceModel();
        refNewResource.Key = hashedValue;
        refNewResource.Type = "style";
        refNewResource.DefaultValue = new ValuePropertyValueModel { ExplicitValue = strStyleName };
        Resources.Add(refNewResource);
        return refNewResource;
      }

      return null;
    }

    /// <summary>
    /// Builds "Snapshots" plus the file name, and matches resources against both the
    /// platform-separator form and the forward-slash form. If none matches, a new snapshot resource
    /// is added. Otherwise its length and UTC write time are refreshed, but only when the file
    /// exists; an empty path does nothing.
    /// </summary>
    public void UpdateSnapshotResource(string strSnapshotFile)
    {
      if (!String.IsNullOrEmpty(strSnapshotFile))
      {
        string refRelativePath = Path.Combine("Snapshots", Path.GetFileName(strSnapshotFile));
        string refRelativePathFormatted = refRelativePath.Replace("\\", "/");

        ResourceModel refResource = Resources.Where(resource => resource.DefaultValue is DataUriValueModel && (((resource.DefaultValue as DataUriValueModel).DataRelativePath == refRelativePath) || ((resource.DefaultValue as DataUriValueModel).DataRelativePath == refRelativePathFormatted))).FirstOrDefault();
        if (refResource == null)
        {
          AddSnapshotResource(strSnapshotFile);
        }
        else
        {
          if (File.Exists(strSnapshotFile))
          {
            FileInfo refFileInfo = new FileInfo(strSnapshotFile);
            refResource.Length = refFileInfo.Length;
            refResource.LastModificationDate = refFileInfo.LastWriteTimeUtc;
          }
        }
      }
    }

    /// <summary>
    /// Adds a "snapshot" resource under strKey, or a new GUID string, unless that key already
    /// exists, in which case it returns null. Size and timestamp are filled only when the file
    /// exists, and the stored relative path uses the platform separator.
    /// </summary>
    public ResourceModel AddSnapshotResource(string strSnapshotFile, string strKey = "")
    {
      string hashedValue = String.IsNullOrEmpty(strKey) ? Guid.NewGuid().ToString() : strKey;

      if (Resources.Where(resource => resource.Key == hashedValue).ToList().Count == 0)
      {
        ResourceModel refNewResource = new ResourceModel();
        refNewResource.Key = hashedValue;
        refNewResource.Type = "snapshot";
        if (File.Exists(strSnapshotFile))
        {
          FileInfo refFileInfo = new FileInfo(strSnapshotFile);
          refNewResource.Length = refFileInfo.Length;
          refNewResource.LastModificationDate = refFileInfo.LastWriteTimeUtc;
        }
        string refRelativePath = Path.Combine("Snapshots", Path.GetFileName(strSnapshotFile));
        refNewResource.DefaultValue = new DataUriValueModel { ServicesLocator = ServicesLocator, DataRelativePath = refRelativePath };
        Resources.Add(refNewResource);
        return refNewResource;
      }

      return null;
    }

    /// <summary>
    /// The space must have a non-empty name even when strName is passed, and strName defaults to
    /// that name. The snapshot path is "Snapshots" plus the name's hash code in hexadecimal of at
    /// least two digits plus ".jpg". The first resource matching either separator form is removed.
    /// </summary>
    public void RemoveSnapshotResource(SpaceModel refSpaceModel, string strName = "")
    {
      if (refSpaceModel != null && !String.IsNullOrEmpty(refSpaceModel.Name))
      {
        if(String.IsNullOrEmpty(strName))
        {
          strName = refSpaceModel.Name;
        }

        string refSnapshotRelativePath = Path.Combine("Snapshots", strName.GetHashCode().ToString("x2") + ".jpg");
        string refSnapshotRelativePathFormatted = refSnapshotRelativePath.Replace("\\", "/");

        ResourceModel refResource = Resources.Where(resource => resource.DefaultValue is DataUriValueModel && (((resource.DefaultValue as DataUriValueModel).DataRelativePath == refSnapshotRelativePath) || ((resource.DefaultValue as DataUriValueModel).DataRelativePath == refSnapshotRelativePathFormatted))).FirstOrDefault();
        if (refResource != null)
        {
          RemoveResource(refResource);
        }
      }
    }

    /// <summary>
    /// Unreferences the resource before removing it, so the removal handlers see a model already
    /// dropped by its referencers.
    /// </summary>
    public void RemoveResource(ResourceModel refResourceModel)
    {
      refResourceModel.RequestUnreferenceModel(null);
      Resources.Remove(refResourceModel);
    }

    /// <summary>
    /// Unreferences first, then removes; the same order applies to the removal helpers that follow.
    /// </summary>
    public void RemoveContract(ContractModel refContractModel)
    {
      refContractModel.RequestUnreferenceModel(null);
      Contracts.Remove(refContractModel);
    }

    public void RemoveConverter(ExternalConvertersModel refConverterModel)
    {
      refConverterModel.RequestUnreferenceModel(null);
      Converters.Remove(refConverterModel);
    }

    public void RemoveExternalAsset(ExternalAssetModel refExternalAssetModel)
    {
      refExternalAssetModel.RequestUnreferenceModel(null);
      ExternalAssets.Remove(refExternalAssetModel);
    }

    public void RemoveCMS(CMSModel refCMSModel)
    {
      refCMSModel.RequestUnreferenceModel(null);
      CMSItems.Remove(refCMSModel);
    }

    public void RemoveRemotePresentation(RemotePresentationModel refRemotePresentationModel)
    {
      refRemotePresentationModel.RequestUnreferenceModel(null);
      RemotePresentations.Remove(refRemotePresentationModel);
    }

    /// <summary>
    /// Moves a visual into a plain items collection, with a branch for each kind of current parent.
    /// A negative position appends. When source and target are the same collection and the visual
    /// sits before the target position, the position is decremented to make up for the removal. For
    /// example, moving A in [A,B,C] to position 2 gives 1 and then [B,A,C]. A visual without a
    /// parent is left untouched.
    /// </summary>
    public void MoveItem(ContainableVisualModel refContainableVisualModel, IVisualsCollectionModel refTargetCollectionModel, int position = -1)
    {
      if (refContainableVisualModel.Parent != null)
      {
        if (refContainableVisualModel.Parent is IVisualsCollectionModel)
        {
          m_bIgnoreModelUnreferencing = true;
          if (((refContainableVisualModel.Parent as IVisualsCollectionModel) == refTargetCollectionModel) && (refTargetCollectionModel.Items.IndexOf(refContainableVisualModel) < position))
          {
            position--;
          }
          (refContainableVisualModel.Parent as IVisualsCollectionModel).Items.Remove(refContainableVisualModel);
          if (position < 0)
          {
            refTargetCollectionModel.Items.Add(refContainableVisualModel);
          }
          else
          {
            refTargetCollectionModel.Items.Insert(position, refContainableVisualModel);
          }
          m_bIgnoreModelUnreferencing = false;
        }
        else if (refContainableVisualModel.Parent is VisualCollectionItemProviderModel)
        {
          // The whole visual provider is removed from its collection, and the visual it held is
          // added to the target. No same-collection position adjustment is made here.
          m_bIgnoreModelUnreferencing = true;
          VisualCollectionItemProviderModel refCollectionItemProvider = refContainableVisualModel.Parent as VisualCollectionItemProviderModel;
          ContainableVisualModel refContainableVisual = refCollectionItemProvider.Visual;
          (refCollectionItemProvider.Parent as CollectionModel).RemoveVisualProvider(refCollectionItemProvider, false);

          if (position < 0)
          {
            refTargetCollectionModel.Items.Add(refContainableVisual);
          }
          else
          {
            refTargetCollectionModel.Items.Insert(position, refContainableVisual);
          }
          m_bIgnoreModelUnreferencing = false;
        }
        else if (refContainableVisualModel.Parent is DataSourceCollectionItemProviderModel)
        {
          // The data source is removed from its collection, and the visual that was its master is
          // added to the target.
          m_bIgnoreModelUnreferencing = true;
          DataSourceCollectionItemProviderModel refDataSourceCollectionItemProvider = refContainableVisualModel.Parent as DataSourceCollectionItemProviderModel;
          (refDataSourceCollectionItemProvider.Parent as CollectionModel).RemoveDataSource(refDataSourceCollectionItemProvider);
          if (position < 0)
          {
            refTargetCollectionModel.Items.Add(refContainableVisualModel);
          }
          else
          {
            refTargetCollectionModel.Items.Insert(position, refContainableVisualModel);
          }
          m_bIgnoreModelUnreferencing = false;
        }
        else if (refContainableVisualModel.VisualContext is TemplateContext && ((refContainableVisualModel.VisualContext as TemplateContext).RootVisual == refContainableVisualModel))
        {
          TemplateContext refTemplateContext = (refContainableVisualModel.VisualContext as TemplateContext);
          m_bIgnoreModelUnreferencing = true;
          DataSourceCollectionItemProviderModel refDataSource = refTemplateContext.DataSource;
          (refDataSource.Master as VisualPropertyValueModel).Composite = null;
          refDataSource.Master = null;
          if (position < 0)
          {
            refTargetCollectionModel.Items.Add(refContainableVisualModel);
          }
          else
          {
            refTargetCollectionModel.Items.Insert(position, refContainableVisualModel);
          }
          m_bIgnoreModelUnreferencing = false;
        }
      }
    }
    /// <summary>
    /// Moves a visual into a collection's providers and returns the position actually used, which
    /// can be decremented and is -1 when the visual is appended. A visual from an items collection
    /// is wrapped in a new provider that is inserted before its Visual is assigned. Visuals already
    /// held by a provider or a data source move together with that provider.
    /// </summary>
    public int MoveItem(ContainableVisualModel refContainableVisualModel, CollectionModel refTargetCollectionModel, int position = -1)
    {
      if (refContainableVisualModel.Parent != null)
      {
        if (refContainableVisualModel.Parent is IVisualsCollectionModel)
        {
          m_bIgnoreModelUnreferencing = true;
          (refContainableVisualModel.Parent as IVisualsCollectionModel).Items.Remove(refContainableVisualModel);
          VisualCollectionItemProviderModel refVisualCollectionItemProviderModel = new VisualCollectionItemProviderModel();
          if (position < 0)
          {
            refTargetCollectionModel.Providers.Add(refVisualCollectionItemProviderModel);
          }
          else
          {
            refTargetCollectionModel.Providers.Insert(position, refVisualCollectionItemProviderModel);
          }
          refVisualCollectionItemProviderModel.Visual = refContainableVisualModel;
          m_bIgnoreModelUnreferencing = false;
        }
        else if (refContainableVisualModel.Parent is VisualCollectionItemProviderModel)
        {
          VisualCollectionItemProviderModel refVisualCollectionItemProviderModel = refContainableVisualModel.Parent as VisualCollectionItemProviderModel;

          refVisualCollectionItemProviderModel.Visual = refContainableVisualModel;
          if (refVisualCollectionItemProviderModel.Parent is CollectionModel)
          {
            m_bIgnoreModelUnreferencing = true;
            // Same-collection adjustment as in the items overload, but indices are taken from
            // Providers.
            if (((refVisualCollectionItemProviderModel.Parent as CollectionModel) == refTargetCollectionModel) && (refTargetCollectionModel.Providers.IndexOf(refVisualCollectionItemProviderModel) < position))
            {
              position--;
            }
            (refVisualCollectionItemProviderModel.Parent as CollectionModel).Providers.Remove(refVisualCollectionItemProviderModel);
            if (position < 0)
            {
              refTargetCollectionModel.Providers.Add(refVisualCollectionItemProviderModel);
            }
            else
            {
              refTargetCollectionModel.Providers.Insert(position, refVisualCollectionItemProviderModel);
            }
            m_bIgnoreModelUnreferencing = false;
          }
        }
        else if (refContainableVisualModel.Parent is DataSourceCollectionItemProviderModel)
        {
          DataSourceCollectionItemProviderModel refDataSourceCollectionItemProviderModel = refContainableVisualModel.Parent as DataSourceCollectionItemProviderModel;
          if (refDataSourceCollectionItemProviderModel.Parent is CollectionModel)
          {
            m_bIgnoreModelUnreferencing = true;
            if (((refDataSourceCollectionItemProviderModel.Parent as CollectionModel) == refTargetCollectionModel) && (refTargetCollectionModel.Providers.IndexOf(refDataSourceCollectionItemProviderModel) < position))
            {
              position--;
            }
            (refDataSourceCollectionItemProviderModel.Parent as CollectionModel).Providers.Remove(refDataSourceCollectionItemProviderModel);
            if (position < 0)
            {
              refTargetCollectionModel.Providers.Add(refDataSourceCollectionItemProviderModel);
            }
            else
            {
              refTargetCollectionModel.Providers.Insert(position, refDataSourceCollectionItemProviderModel);
            }
            m_bIgnoreModelUnreferencing = false;
          }
        }
        else if (refContainableVisualModel.VisualContext is TemplateContext && ((refContainableVisualModel.VisualContext as TemplateContext).RootVisual == refContainableVisualModel))
        {
          // A template root is detached from its data source master and wrapped in a new provider
          // in the target collection.
          TemplateContext refTemplateContext = (refContainableVisualModel.VisualContext as TemplateContext);
          m_bIgnoreModelUnreferencing = true;
          DataSourceCollectionItemProviderModel refDataSource = refTemplateContext.DataSource;
          (refDataSource.Master as VisualPropertyValueModel).Composite = null;
          refDataSource.Master = null;
          VisualCollectionItemProviderModel refVisualCollectionItemProviderModel = new VisualCollectionItemProviderModel();
          if (position < 0)
          {
            refTargetCollectionModel.Providers.Add(refVisualCollectionItemProviderModel);
          }
          else
          {
            refTargetCollectionModel.Providers.Insert(position, refVisualCollectionItemProviderModel);
          }
          refVisualCollectionItemProviderModel.Visual = refContainableVisualModel;
          m_bIgnoreModelUnreferencing = false;
        }
      }

      return position;
    }

    /// <summary>
    /// Makes the visual the master of the target data source by wrapping it in a new non-binding
    /// VisualPropertyValueModel, which is set as Master before its Composite is assigned. A visual
    /// whose parent is a data source provider matches no branch and is not moved.
    /// </summary>
    public void MoveItem(ContainableVisualModel refContainableVisualModel, DataSourceCollectionItemProviderModel refTargetModel)
    {
      if (refContainableVisualModel.Parent != null)
      {
        if (refContainableVisualModel.Parent is IVisualsCollectionModel)
        {
          m_bIgnoreModelUnreferencing = true;
          (refContainableVisualModel.Parent as IVisualsCollectionModel).Items.Remove(refContainableVisualModel);
          refTargetModel.Master = null;
          VisualPropertyValueModel refVisualPropertyValueModel = new VisualPropertyValueModel()
          {
            IsBinding = false
          };
          refTargetModel.Master = refVisualPropertyValueModel;
          refVisualPropertyValueModel.Composite = refContainableVisualModel;
          m_bIgnoreModelUnreferencing = false;
        }
        else if (refContainableVisualModel.Parent is VisualCollectionItemProviderModel)
        {
          VisualCollectionItemProviderModel refVisualCollectionItemProviderModel = refContainableVisualModel.Parent as VisualCollectionItemProviderModel;

          if (refVisualCollectionItemProviderModel.Parent is CollectionModel)
          {
            m_bIgnoreModelUnreferencing = true;
            // The visual is detached from its provider before the now-empty provider is removed
            // from its collection.
            refVisualCollectionItemProviderModel.Visual = null;
            (refVisualCollectionItemProviderModel.Parent as CollectionModel).Providers.Remove(refVisualCollectionItemProviderModel);
            VisualPropertyValueModel refVisualPropertyValueModel = new VisualPropertyValueModel()
            {
              IsBinding = false
            };
            refTargetModel.Master = refVisualPropertyValueModel;
            refVisualPropertyValueModel.Composite = refContainableVisualModel;
            m_bIgnoreModelUnreferencing = false;
          }
        }
        else if (refContainableVisualModel.VisualContext is TemplateContext && ((refContainableVisualModel.VisualContext as TemplateContext).RootVisual == refContainableVisualModel))
        {
          TemplateContext refTemplateContext = (refContainableVisualModel.VisualContext as TemplateContext);
          m_bIgnoreModelUnreferencing = true;
          DataSourceCollectionItemProviderModel refDataSource = refTemplateContext.DataSource;
          (refDataSource.Master as VisualPropertyValueModel).Composite = null;
          refDataSource.Master = null;
          VisualPropertyValueModel refVisualPropertyValueModel = new VisualPropertyValueModel()
          {
            IsBinding = false
          };
          refTargetModel.Master = refVisualPropertyValueModel;
          refVisualPropertyValueModel.Composite = refContainableVisualModel;
          m_bIgnoreModelUnreferencing = false;
        }
      }
    }

    public CompositeModel GetCompositeByPath(string strFullPath, out string strPropertyPath)
    {
      strPropertyPath = String.Empty;

      strFullPath = Uri.UnescapeDataString(strFullPath);
      strFullPath = strFullPath.Replace('\\', '/');

      CompositeModel refResult = null;

      if ((strFullPath.StartsWith("contracts://") || strFullPath.StartsWith("player://contracts/")))
      {
        string strFullContractPath;
        if(strFullPath.StartsWith("contracts://"))
        {
          strFullContractPath = strFullPath.Substring("contracts://".Length);
        }
        else
        {
          strFullContractPath = strFullPath.Substring("player://contracts/".Length);
        }

        List<string> lstContractPath = strFullContractPath.Split('/').ToList();
        string strContractName = lstContractPath[0];
        lstContractPath.RemoveAt(0);
        // Appends each remaining segment followed by a slash; the trailing slash is trimmed just
        // below.
        strPropertyPath = lstContractPath.Aggregate(strPropertyPath, (current, path) => current + (path + "/"));
        if (strPropertyPath.Length > 0)
        {
          strPropertyPath = strPropertyPath.Substring(0, strPropertyPath.Length - 1);
        }
        refResult = GetContractByName(strContractName);
      }

      // Same split as for contracts: the first segment names the external asset and the rest
      // becomes the property path.
      if (strFullPath.StartsWith("player://externals/"))
      {
        string strFullEAPath = strFullPath.Substring("player://externals/".Length);
        List<string> lstContractPath = strFullEAPath.Split('/').ToList();
        string strEAName = lstContractPath[0];
        lstContractPath.RemoveAt(0);
        strPropertyPath = lstContractPath.Aggregate(strPropertyPath, (current, path) => current + (path + "/"));
        if (strPropertyPath.Length > 0)
        {
          strPropertyPath = strPropertyPath.Substring(0, strPropertyPath.Length - 1);
        }
        refResult = GetExternalAssetByName(strEAName);
      }

      if (strFullPath.StartsWith("player://converters/"))
      {
        string strFullEAPath = strFullPath.Substring("player://converters/".Length);
        List<string> lstContractPath = strFullEAPath.Split('/').ToList();
        string strEAName = lstContractPath[0];
        refResult = GetConverterByName(strEAName);
      }

      if (strFullPath.StartsWith("visuals://") || (strFullPath.StartsWith("player://visuals/")))
      {
        string strFullVisualsPath;
        if(strFullPath.StartsWith("visuals://"))
        {
          strFullVisualsPath = strFullPath.Substring("visuals://".Length);
        }
        else
        {
          strFullVisualsPath = strFullPath.Substring("player://visuals/".Length);
        }

        // The first segment must equal this presentation's name, case-insensitively, because the
        // static overload starts matching at this node.
        List<string> lstVisualPath = strFullVisualsPath.Split('/').ToList();
        refResult = GetCompositeByPath(this, lstVisualPath, out strPropertyPath);
      }

      return refResult;
    }

    /// <summary>
    /// Walks the path one segment per level: the first segment must match the node's name
    /// case-insensitively, otherwise the result is null. Segments that resolve through GetChild are
    /// consumed, and the leftover ones become the property path of the deepest node found. For
    /// example, [Root, Layer1, Opacity] with no child "Opacity" returns Layer1 with "Opacity". The
    /// list is consumed in place, and an empty list throws.
    /// </summary>
    public static CompositeModel GetCompositeByPath(IPresentationModelNode refVisual, List<string> lstPath, out string strPropertyPath)
    {
      strPropertyPath = String.Empty;

      if (lstPath.First().ToLowerInvariant() == refVisual.Name.ToLowerInvariant())
      {
        // A path that ends exactly at this node returns it with an empty property path.
        if (lstPath.Count() == 1)
        {
          return refVisual as CompositeModel;
        }

        if (refVisual != null)
        {
          IPresentationModelNode refModel = refVisual;
          lstPath.RemoveAt(0);
          string strName = lstPath.First();
          IPresentationModelNode refItem = refModel.GetChild(strName);
          if (refItem != null)
          {
            return GetCompositeByPath(refItem, lstPath, out strPropertyPath);
          }
        }

        // A leftover first segment equal to this node's name, compared case-sensitively, is
        // dropped rather than kept as a property name. For example, a leftover [Layer1] at node
        // Layer1 gives an empty property path.
        if ((lstPath.Count > 0) && (lstPath[0] == refVisual.Name))
        {
          lstPath.RemoveAt(0);
        }
        strPropertyPath = lstPath.Aggregate(strPropertyPath, (current, path) => current + (path + "/"));
        if (strPropertyPath.Length > 0)
        {
          strPropertyPath = strPropertyPath.Substring(0, strPropertyPath.Length - 1);
        }
        // Returns null when the node found is not a CompositeModel, even if the path matched.
        return refVisual as CompositeModel;
      }
      else
      {
        return null;
      }
    }
  }
}
