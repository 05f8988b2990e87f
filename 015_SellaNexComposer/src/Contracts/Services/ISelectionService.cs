using System;
using System.Collections.Generic;

using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.XmlModel.Interfaces;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Interfaces;
using SellaNex.Composer.Common.Interfaces.Providers;
using SellaNex.Events;
using SellaNex.SystemCore;
using SellaNex.Composer.Services;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Composer.Contracts.Services
{
    /// <summary>
    /// Service maintaining an up-to-date selected object list, and an up-to-date selection properties provider.
    /// </summary>
    public interface ISelectionService : IIFWService
    {
        /// <summary>
        /// Gets the selected object list.
        /// </summary>
        /// <value>The selection.</value>
        IFWObservableCollection<ISelectableObject> Selection
        {
            // Live list of selected objects; changes are announced by ItemSelected, ItemUnselected
            // and SelectionChanged.
            get;
        }

        /// <summary>
        /// Gets the selection owner.
        /// </summary>
        /// <value>The selection owner.</value>
        CollectionModel SelectionOwner
        {
            // Collection model that owns the current selection, read-only.
            get;
        }

        /// <summary>
        /// Returns true if the selection is spread over layer, else false.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [is selection spread over layers]; otherwise, <c>false</c>.
        /// </value>
        bool IsSelectionSpreadOverLayers
        {
            // True when the selected items sit in more than one layer, which callers use when an
            // action needs them in one layer.
            get;
        }

        /// <summary>
        /// Gets the selection agregate.
        /// </summary>
        /// <value>The selection agregate.</value>
        SelectionAgregateVM SelectionAgregate
        {
            // View-model aggregating the properties of all selected items;
            // SelectionAgregateChanged reports when it is replaced.
            get;
        }

        /// <summary>
        /// Gets a properties provider, up to date with the selection.
        /// </summary>
        /// <value>The properties provider.</value>
        IPropertiesProvider PropertiesProvider
        {
            // Properties provider that follows the selection; PropertiesProviderChanged reports
            // each replacement.
            get;
        }

       

        /// <summary>
        /// Gets or sets a value indicating whether [fast selection mode enabled].
        /// In fast selection mode any item selected will be unselected without need of SelectionModifier.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [fast selection mode enabled]; otherwise, <c>false</c>.
        /// </value>
        bool IsFastSelectionModeEnabled
        {
            // When on, selecting an item that is already selected unselects it without needing a
            // modifier key.
            get;
            set;
        }

        /// <summary>
        /// Occurs when an item is selected.
        /// </summary>
        event EventHandler<IFWGenericEventArgs<ISelectableObject>> ItemSelected;

        /// <summary>
        /// Occurs when an item is unselected.
        /// </summary>
        event EventHandler<IFWGenericEventArgs<ISelectableObject>> ItemUnselected;

        /// <summary>
        /// Occurs when selection is changed.
        /// </summary>
        event EventHandler SelectionChanged;

        /// <summary>
        /// Occurs when selection aggregated properties are modified.
        /// </summary>
        event IFWPropertyChangedEventHandler<SelectionAgregateVM> SelectionAgregateChanged;

        /// <summary>
        /// Occurs when selection properties provider is changed.
        /// </summary>
        event IFWPropertyChangedEventHandler<IPropertiesProvider> PropertiesProviderChanged;

        #region Select/Unselect methods

        /// <summary>
        /// Select the ISelectableObject attached to the AbstractModel refSelectedModel.
        /// </summary>
        /// <param name="refSelectedModel">The AbstractModel to be selected.</param>
        /// <param name="bUnselectOthers">Set to true, all previously selected ISelectableObject's are unselected.</param>
        void Select(AbstractModel refSelectedModel, bool bUnselectOthers = false);

        /// <summary>
        /// Select the ISelectableObject.
        /// </summary>
        /// <param name="refSelectableObject">The ISelectableObject to be selected.</param>
        /// <param name="bUnselectOthers">Set to true, all previously selected ISelectable's are unselected.</param>
        void Select(ISelectableObject refSelectableObject, bool bUnselectOthers = false);

        /// <summary>
        /// Select the ISelectableObject attached to the AbstractModel's in lstSelectedModels.
        /// </summary>
        /// <param name="lstSelectedModels">The list of AbstractModel's which attached ISelectableObject's are to be selected.</param>
        /// <param name="bUnselectOthers">Set to true, all previously selected ISelectableObject's are unselected.</param>
        void Select(List<AbstractModel> lstSelectedModels, bool bUnselectOthers = false);

        /// <summary>
        /// Select the ISelectableObjects referenced in the list lstSelectableObject.
        /// </summary>
        /// <param name="lstSelectableObject">The list of ISelectableObject to be selected.</param>
        /// <param name="bUnselectOthers">Set to true, all previously selected ISelectableObject's are unselected.</param>
        void Select(List<ISelectableObject> lstSelectableObject, bool bUnselectOthers = false);

        /// <summary>
        /// Unselects the specified ref selectable object.
        /// </summary>
        /// <param name="refSelectableObject">The ref selectable object.</param>
        void Unselect(ISelectableObject refSelectableObject);
        /// <summary>
        /// Unselects every selected object for which the predicate returns true and leaves the rest
        /// selected.
        /// </summary>
        void Unselect(Predicate<ISelectableObject> dlgUnselectionPredicate);

        /// <summary>
        /// Unselects all selected ISelectableObject's.
        /// </summary>
        /// <param name="bUnsetSpace"><c>true</c> to unselect the current selected space too, otherwise <c>false</c>.</param>
        void UnselectAll(bool bUnsetSpace = false);

        #endregion

        #region Retrieve methods

        /// <summary>
        /// Returns the last selected item (selected) of a specific type.
        /// </summary>
        /// <typeparam name="T">the specific type we are looking for</typeparam>
        /// <returns>The specific object</returns>
        T GetLastSelectedItem<T>() where T : ISelectableObject;

        /// <summary>
        /// Returns the last selected Model of a specific type.
        /// </summary>
        /// <typeparam name="T">the specific type we are looking for</typeparam>
        /// <returns>The specific object</returns>
        T GetLastSelectedModel<T>() where T : class;

        /// <summary>
        /// Gets the selected models.
        /// </summary>
        /// <returns></returns>
        List<AbstractModel> GetSelectedModels();

        /// <summary>
        /// Returns true if the model is selected (a selectable object containing this model is in the selection), else false.
        /// </summary>
        /// <param name="refModel">The ref model.</param>
        /// <returns>
        /// 	<c>true</c> if [is model selected] [the specified ref model]; otherwise, <c>false</c>.
        /// </returns>
        bool IsModelSelected(AbstractModel refModel);

        /// <summary>
        /// Gets the selection for model.
        /// </summary>
        /// <param name="refModel">The ref model.</param>
        /// <param name="strSelectableReferenceTag">The string selectable reference tag.</param>
        /// <returns></returns>
        ISelectableObject GetSelectableForModel(AbstractModel refModel, string strSelectableReferenceTag);

        #endregion

        #region Views

        /// <summary>
        /// Creates a view on the selection (a new IFWObservableCollection updated each time the selection changes).
        /// </summary>
        /// <typeparam name="T">The type of item to get in the new list.</typeparam>
        /// <returns>The new IFWObservableCollection.</returns>
        IFWObservableCollection<T> CreateSelectionView<T> () where T : ISelectableObject;

        /// <summary>
        /// Creates a view on the selection (a new IFWObservableCollection updated each time the selection changes), filtering the items in the view.
        /// </summary>
        /// <typeparam name="T">The type of item to get in the new list.</typeparam>
        /// <param name="dlgViewFilter">A filter</param>
        /// <returns>The new IFWObservableCollection.</returns>
        IFWObservableCollection<T> CreateSelectionView<T>(ItemEvaluationDelegate<ISelectableObject> dlgViewFilter) where T : ISelectableObject;

        #endregion

        /// <summary>
        /// Renvoie l'item sélectionné d'une liste de type INamedModel
        /// ce type peut être :
        /// Container, Stylesheet, Filter, Trigger, Action
        /// </summary>
        /// <returns>retourne le document courant</returns>
        INamedModel GetSelectedSequenceOrSpace();

        /// <summary>
        /// Returns the space currently selected, separate from the object selection list.
        /// </summary>
        SpaceModel GetSelectedSpace();

        /// <summary>
        /// Évènement déclenché à chaque fois que la selection change.
        /// </summary>
        event EventHandler<SelectionEventArgs> SelectedSequenceOrSpaceChanged;

        /// <summary>
        /// Evenement déclenchée lorsque la sélection est modifiée depuis ce que l'on peut appeler la 'space view'.
        /// C'est-à-dire tous les endroit qui ne sont pas la treeview ou la playview
        /// </summary>
        event EventHandler<SelectionEventArgs> SelectedSpaceLeave;
    }
}
