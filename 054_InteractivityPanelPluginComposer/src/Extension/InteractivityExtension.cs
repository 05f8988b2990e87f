/*
 * Exported through MEF as an extension. When loaded, it registers the trigger and action editing
 * window service and follows the selection service. Each time the last selected design changes, it
 * moves its visual, container and asset-domain change handlers from the old design's model to the
 * new one. Any of those changes then prunes the design's attachments: each attachment for which
 * the interactivity service finds no trigger definition is removed. Load must run before anything
 * else, because every other member resolves services through the locator it stores.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.ViewModel;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Extensibility.Services;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Presentation.Model.Triggers;
using SellaNex.Presentation.Model.Properties;

namespace InteractivityPanel.Plugin.Composer.Extension
{
  [Export(typeof(IExtension))]
  public class InteractivityExtension : IExtension
  {
    #region Fields

    /// <summary>
    /// Last selected Design
    /// </summary>
    protected DesignLocalCompositeVM m_refDesignComposite;

    /// <summary>
    /// Service locator
    /// </summary>
    private IIFWServicesLocator m_refServicesLocator;
    #endregion Fields
    #region Properties

    /// <summary>
    /// Service Locator Properties
    /// </summary>
    public IIFWServicesLocator ServicesLocator
    {
      get { return m_refServicesLocator; }
      // Private, so the locator can only be set through Load.
      private set
      {
        if (m_refServicesLocator != value)
        {
          m_refServicesLocator = value;
        }
      }
    }
    #endregion Properties

    #region Methods 
    
    /// <summary>
    /// This methods allows to load the extension 
    /// and the differents registered services
    /// </summary>
    /// <param name="ServicesLocator"> The services locator instance</param>
    public void Load(IIFWServicesLocator ServicesLocator)
    {
      //we set up the current services locator
      this.ServicesLocator = ServicesLocator;
      // Resolve is called before the null check in Dispose, so Load itself needs a locator that
      // can supply a selection service.
      ISelectionService refSelectionService = ServicesLocator.Resolve<ISelectionService>();

      //we handle the selected item changed event
      refSelectionService.SelectionChanged += OnSelectionChanged;

      // The trigger and action edition is offered as the window service that the panel and the
      // action editors resolve.
      ServicesLocator.Add<ITriggerActionWindowService>(new TriggerActionsEditionVM(ServicesLocator));
    }

    /// <summary>
    /// Dispose methods for deleting services registration
    /// IDisposable interface must be implemented
    /// </summary>
    public void Dispose()
    {
      // Guards a Dispose that happens without a prior Load.
      if (ServicesLocator != null)
        ServicesLocator.Remove<ITriggerActionWindowService>();
    }

    /// <summary>
    /// Allow to update the model when properties are changed
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="refArgs"></param>
    protected void OnSelectionChanged(object sender, EventArgs refArgs)
    {
      // The previous design is kept so its handlers can be detached after the new selection has
      // been wired.
      DesignLocalCompositeVM refOldDesignVM = m_refDesignComposite;

      m_refDesignComposite = ServicesLocator.Resolve<ISelectionService>()
                                          .GetLastSelectedItem<DesignLocalCompositeVM>();
      // Reselecting the same design view model does no work, so its handlers are never attached
      // twice.
      if (refOldDesignVM != m_refDesignComposite)
      {
        if (m_refDesignComposite != null && m_refDesignComposite.Model as ContainableVisualModel != null)
        {
          var refCloneArrivedString = (m_refDesignComposite.Model as ContainableVisualModel);
          refCloneArrivedString.VisualChanged += OnAssetVisualChanged;
          refCloneArrivedString.ContainerChanged += OnAssetContainerChanged;

          // Only asset models get the domain handler, and only when they have a domain; the same
          // test decides the detach below, so attach and detach stay paired.
          if (refCloneArrivedString as AssetModel != null && (refCloneArrivedString as AssetModel).Domain != null)
            ((refCloneArrivedString as AssetModel).Domain as ValuePropertyValueModel).ExplicitValueChanged +=
              OnAssetDomainChangedChanged;
        }
        if (refOldDesignVM != null && refOldDesignVM.Model as ContainableVisualModel != null)
        {
          var refCloneArrivedString = (refOldDesignVM.Model as ContainableVisualModel);
          refCloneArrivedString.VisualChanged -= OnAssetVisualChanged;
          refCloneArrivedString.ContainerChanged -= OnAssetContainerChanged;

          if (refCloneArrivedString as AssetModel != null && (refCloneArrivedString as AssetModel).Domain != null)
            ((refCloneArrivedString as AssetModel).Domain as ValuePropertyValueModel).ExplicitValueChanged -=
              OnAssetDomainChangedChanged;
        }
      }
    }

    /// <summary>
    /// All three handlers ignore their arguments and rerun the same pruning over the currently
    /// selected design.
    /// </summary>
    private void OnAssetContainerChanged(object sender, IFWPropertyChangedEventArgs<string> args)
    {
      this.UpdateModelTriggers();
    }

    private void OnAssetVisualChanged(object sender, IFWPropertyChangedEventArgs<string> args)
    {
      this.UpdateModelTriggers();
    }

    private void OnAssetDomainChangedChanged(object sender, IFWPropertyChangedEventArgs<string> args)
    {
      this.UpdateModelTriggers();
    }

    /// <summary>
    /// Allow to update Model in terms of triggers association
    /// </summary>
    protected void UpdateModelTriggers()
    {
      // Attachments to drop are collected first and removed after the loop, so the collection is
      // not changed while it is being enumerated.
      List<AttachmentModel> refListTriggersToRemove = new List<AttachmentModel>();
      var refInteractivityService = ServicesLocator.Resolve<IInteractivityService>();
      if (m_refDesignComposite != null &&
          (m_refDesignComposite.Model as VisualModel).Attachments != null)
      {
        foreach (
          AttachmentModel refTriggerModel in (m_refDesignComposite.Model as VisualModel).Attachments)
        {
          var refTriggerDefinitionVM = refInteractivityService.GetTriggerDefinitionForTriggerModel(m_refDesignComposite,
                                                                                    refTriggerModel as TriggerModel);

          // An attachment the interactivity service cannot match to a trigger definition for this
          // design is treated as no longer valid here.
          if (refTriggerDefinitionVM == null)
          {
            refListTriggersToRemove.Add(refTriggerModel);
          }
        }
        foreach (AttachmentModel refTriggerModelToRemove in refListTriggersToRemove)
        {
          (m_refDesignComposite.Model as VisualModel).Attachments.Remove(refTriggerModelToRemove);
        }
      }
    }
  }
  #endregion Methods
}
