using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Common.Toolbox;
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.Composer.Extensibility.Services;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator;
using SellaNex.Composer.Extensibility.Contracts;
using SellaNex.Composer.Extensibility.Helpers;

namespace SellaNex.Composer.Common.Workspace.Panels
{
    /// <summary>
    /// Base for toolbox panels: it builds one insert command that adds a toolbox item's content
    /// under the current selection, places it at a default position, records the insertion as one
    /// undo action and selects the result.
    /// </summary>
    public abstract class AbstractToolboxPanel : PanelItemsCollectionVM
    {
        #region Properties

        /// <summary>
        /// Property path : InsertCommand
        /// </summary>
        protected IFWDelegateCommand m_refInsertCommand;
        /// <summary>
        /// InsertCommandProperty's description (just to remind that it is possible and even recommended to add a description to each property).
        /// </summary>
        public IFWDelegateCommand InsertCommand
        {
            get
            {
                return m_refInsertCommand;
            }
            set
            {
                IFWDelegateCommand refOldValue = m_refInsertCommand;

                // A change goes through only when validation accepts it; by default that means a
                // different reference, so setting the same command again raises no notification.
                if (ValidateInsertCommandChange(refOldValue, value))
                {
                    m_refInsertCommand = value;
                    // The handler runs before the notifications, so overrides see the new value
                    // already stored but nobody has been notified yet.
                    HandleInsertCommandChanged(refOldValue, m_refInsertCommand);
                    NotifyPropertyChanged("InsertCommand");
                    RaiseInsertCommandChanged(refOldValue, m_refInsertCommand);
                }
            }
        }
        /// <summary>
        /// Event triggered when InsertCommand property has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWDelegateCommand> InsertCommandChanged;
        /// <summary>
        /// Method to raise each time the InsertCommand property value has changed.
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected void RaiseInsertCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
            if (InsertCommandChanged != null)
            {
                InsertCommandChanged(this, new IFWPropertyChangedEventArgs<IFWDelegateCommand>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Method called to ask if a refRequestedValue value change can be accepted for InsertCommand property.
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refRequestedValue">Requested value</param>
        protected virtual bool ValidateInsertCommandChange(IFWDelegateCommand refOldValue, IFWDelegateCommand refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }
        /// <summary>
        /// Method to call when InsertCommand property has changed.
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected virtual void HandleInsertCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
        }
        #endregion Properties


        #region Constructors / Destructors

        protected AbstractToolboxPanel()
		{
            // This goes through the property setter, so subclasses overriding the validate or
            // handle hooks are called before their own constructor body has run.
            InsertCommand = new IFWDelegateCommand(ExecuteInsertCommand, CanExecuteInsertCommand);
		}

        #endregion Constructors / Destructors

        #region Commands

        /// <summary>
        /// Verify if the insert command might be executed.
        /// </summary>
        /// <param name="param">The parameter of the command (here, toolbox panel item).</param>
        private bool CanExecuteInsertCommand(object param)
        {
            // The command stays disabled until a services locator is set and a presentation model
            // is loaded.
            if (ServicesLocator == null)
            {
                return false;
            }

            if (ServicesLocator.HasService<IPresentationService>() && ServicesLocator.Resolve<IPresentationService>().PresentationModel != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Insert the model corresponding to the toolbox item which has sent the command.
        /// </summary>
        /// <param name="param">The parameter of the command (here, toolbox panel item).</param>
        private void ExecuteInsertCommand(object param)
        {
            ToolboxItemDefinitionVM definition = null;
            AbstractToolboxPanelItem toolboxItem = param as AbstractToolboxPanelItem;

            // Parameters that are not toolbox panel items, including null, make the command do
            // nothing.
            if (toolboxItem != null)
            {
                definition = toolboxItem.Definition;
            }

            if (definition != null)
            {
                VisualModel selectedVisual = null;
                ISelectionService selectionService = ServicesLocator.Resolve<ISelectionService>();

                // The string tags the reference taken on the composite, and the same tag must be
                // passed to RemoveReference once the model has been read.
                DesignLocalCompositeVM designComposite = ServicesLocator.Resolve<ICopyPasteService>().GetCompositeRootForTreeManipulations(selectionService.Selection.ToList(), "TBx_EIAC_1", false);
                // With no composite root the content is injected with a null target visual.
                if (designComposite != null)
                {
                    selectedVisual = designComposite.GetModel() as VisualModel;
                    designComposite.RemoveReference("TBx_EIAC_1");
                }

                // Recording starts after the target has been resolved, so only the injection, the
                // placement and the selection end up inside the "Add asset." undo action.
                UndoHelper.TryStartActionRecording(ServicesLocator, "Add asset.", null, false);
                List<AbstractModel> addedModels = ServicesLocator.Resolve<IStencilsService>().InjectMashup(selectedVisual, definition.GetToolboxItemData(), null, false);

                if (addedModels != null)
                {
                    // Only containable visuals get a default position; other added models are
                    // injected and selected unchanged.
                    foreach (ContainableVisualModel visual in addedModels.OfType<ContainableVisualModel>())
                    {
                        DesignPropertiesSet properties = new DesignPropertiesSet();

                        // Without a visual configuration service, the added visuals keep the
                        // position they had at injection.
                        if (ServicesLocator.HasService<IVisualConfigurationService>())
                        {
                            IVisualConfigurationService configurationService = ServicesLocator.Resolve<IVisualConfigurationService>();

                            DesignLocalVisualVM designParent = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(visual.FindAncestor<CollectionModel>(false), "TBx_EIAC_2") as DesignLocalVisualVM;
                            // The placement is computed against the nearest collection ancestor of
                            // the visual, and each tagged reference is released right after use.
                            properties.Merge(configurationService.ConfigureItemAddedAtDefaultPosition(designParent, visual));
                            designParent.RemoveReference("TBx_EIAC_2");

                            DesignLocalCompositeVM designVisual = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(visual, "TBx_EIAC_3");
                            designVisual.ApplyPropertiesSet(properties);
                            designVisual.RemoveReference("TBx_EIAC_3");
                        }
                    }
                }

                // Selection happens before recording stops, so it is part of the same action as
                // the insertion.
                selectionService.Select(addedModels, true);
                UndoHelper.TryStopActionRecording(ServicesLocator, null);
            }
        }
        #endregion Commands
    }
}
