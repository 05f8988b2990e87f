/*
 * Keeps a property editor's edition value and a selectable container style in step, in both
 * directions. On construction it collects the container style definitions offered for the edited
 * visual model, sorts them by name, and selects the one matching the current edition value. Two
 * boolean guards stop the mirrored updates from writing back into each other. Style selection
 * changes are published both through property notification and a typed old/new event.
 */
using System.Linq;
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Common;
using SellaNex.SystemCore;

namespace SellaNex.Composer.Common
{
    public class ContainerStylePropertyEditor : DefaultPropertyEditor
    {
        private IFWObservableCollection<AbstractDesignContainerStyleDefinition> m_refAvailableContainerStyles;
        /// <summary>
        /// Replacing the collection raises a notification. Items added to the existing collection
        /// do not go through this setter.
        /// </summary>
        public IFWObservableCollection<AbstractDesignContainerStyleDefinition> AvailableContainerStyles
        {
            get { return m_refAvailableContainerStyles; }
            set
            {
                m_refAvailableContainerStyles = value;
                NotifyPropertyChanged("AvailableContainerStyles");
            }
        }


        #region Properties

        /// <summary>
        /// selected style property
        /// </summary>
        protected AbstractDesignContainerStyleDefinition m_refSelectedContainerStyle;
        public AbstractDesignContainerStyleDefinition SelectedContainerStyle
        {
            get
            {
                return m_refSelectedContainerStyle;
            }
            set
            {
                AbstractDesignContainerStyleDefinition refOldValue = m_refSelectedContainerStyle;
                // Reference comparison: assigning the same instance again does nothing and raises
                // no events.
                if (m_refSelectedContainerStyle != value)
                {
                    m_refSelectedContainerStyle = value;
                    // This runs before the notifications, so listeners already see EditionValue
                    // updated to the new style when they are told about the selection.
                    HandleSelectedContainerStyleChanged(refOldValue, m_refSelectedContainerStyle);
                    NotifyPropertyChanged("SelectedContainerStyle");
                    RaiseSelectedContainerStyleChanged(refOldValue, m_refSelectedContainerStyle);
                }
            }
        }
        #endregion Properties

        #region Events

        /// <summary>
        /// Occurs when [selected style changed].
        /// </summary>
        public event IFWPropertyChangedEventHandler<AbstractDesignContainerStyleDefinition> SelectedContainerStyleChanged;

        /// <summary>
        /// Raises the selected style changed event.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected void RaiseSelectedContainerStyleChanged(AbstractDesignContainerStyleDefinition refOldValue, AbstractDesignContainerStyleDefinition refNewValue)
        {
            if (SelectedContainerStyleChanged != null)
                SelectedContainerStyleChanged(this, new IFWPropertyChangedEventArgs<AbstractDesignContainerStyleDefinition>(refOldValue, refNewValue));
        }

        #endregion Events


        #region Constructors & Destructor

        public ContainerStylePropertyEditor(SellaNex.ServicesLocator.Interfaces.IIFWServicesLocator refServicesLocator, DesignPropertyVM refProperty) :
            base(refServicesLocator, refProperty)
        {
            RetrieveAvailableContainerStyles();
        }

        #endregion Constructors & Destructor
        #region Protected methods

        /// <summary>
        /// Handles the selected style changed.
        /// </summary>
        /// <param name="refOldValue">The ref old value.</param>
        /// <param name="refNewValue">The ref new value.</param>
        protected virtual void HandleSelectedContainerStyleChanged(AbstractDesignContainerStyleDefinition refOldValue, AbstractDesignContainerStyleDefinition refNewValue)
        {
            // If UpdateSelectedContainerStyle started this change, the value came from
            // EditionValue, so writing it back is skipped.
            if (!m_bIgnoreSelectedContainerChanged) 
            {                
                // The flag makes HandleEditionValueChanged skip UpdateSelectedContainerStyle while
                // EditionValue is assigned, which prevents the two handlers from calling each
                // other in a loop.
                m_bIgnoreEditionValueChangedForSelectedContainer = true;                
                EditionValue = SelectedContainerStyle;
                m_bIgnoreEditionValueChangedForSelectedContainer = false;
            }
        }

        /// <summary>
        /// Handles the edition value changed.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected override void HandleEditionValueChanged(object refOldValue, object refNewValue)
        {
            base.HandleEditionValueChanged(refOldValue, refNewValue);
            // Skipped only while HandleSelectedContainerStyleChanged is writing the selection into
            // EditionValue.
            if (!m_bIgnoreEditionValueChangedForSelectedContainer)
            {
                UpdateSelectedContainerStyle();
            }
        }
        #endregion Protected methods
        bool m_bIgnoreSelectedContainerChanged = false;
        bool m_bIgnoreEditionValueChangedForSelectedContainer = false;
        #region Protected methods
        protected void UpdateSelectedContainerStyle()
        {
            m_bIgnoreSelectedContainerChanged = true;
            // If EditionValue is null or not a style definition, the `as` cast yields null and the
            // selection is cleared.
            SelectedContainerStyle = EditionValue as AbstractDesignContainerStyleDefinition;
            m_bIgnoreSelectedContainerChanged = false;
        }

        protected void RetrieveAvailableContainerStyles()
        {
            var containerStyles = new IFWObservableCollection<AbstractDesignContainerStyleDefinition>();
            DesignPropertyVM element = null;
            // For an aggregate property, only its first sub-property is inspected. First() throws
            // InvalidOperationException if the aggregate has no properties.
            if (DesignNamedValue is DesignAgregatePropertyVM)
            {
                element = (DesignNamedValue as DesignAgregatePropertyVM).Properties.First();
            }
            else
            {
                element = DesignNamedValue as DesignPropertyVM;
            }
            // Any other kind of element leaves containerStyles empty, so AvailableContainerStyles
            // ends up as an empty collection.
            if (element is DesignCompositePropertyVM)
            {
                var aContainableModel = (element as DesignCompositePropertyVM).OwnerModel as SellaNex.Presentation.Model.Visuals.ContainableVisualModel;
                if (aContainableModel != null)
                {
                    // The same key passed here is passed to RemoveReference once the definitions
                    // have been copied out of the composite.
                    var designComposite = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(aContainableModel, "CSPE_RACS");
                    if (designComposite != null)
                    {
                        var containerStyleDefinitions = (designComposite as DesignLocalContainableVisualVM).GetAvailableContainerStyleDefinitions();
                        foreach (var containerStyle in containerStyleDefinitions)
                        {
                            containerStyles.Add(containerStyle);
                        }
                        designComposite.RemoveReference("CSPE_RACS");
                    } 
                }
            }
            
            // The result is a new collection ordered by Name, for example "Card", "Panel",
            // "Sidebar", regardless of the order the composite returned them in.
            AvailableContainerStyles = new IFWObservableCollection<AbstractDesignContainerStyleDefinition>(containerStyles.OrderBy(item => item.Name));

            // This must run after the list is filled so the initial selection reflects the edition
            // value the editor was created with.
            UpdateSelectedContainerStyle();
        }

        #endregion Protected methods
        #region Public methods

        /// <summary>
        /// Cleanup this instance.
        /// </summary>
        public override void Dispose()
        {
            // Setting the selection to null below still goes through the setter after base
            // disposal. If a style was selected, that assigns null to EditionValue and raises both
            // change notifications.
            base.Dispose();
            this.AvailableContainerStyles.Clear();
            this.SelectedContainerStyle = null;
        }

        #endregion Public methods
    }
}
