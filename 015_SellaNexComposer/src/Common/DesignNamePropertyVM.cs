/*
 * Shows and edits an element's name, and records whether it has been renamed. It follows the
 * owner's NameChanged event to rebuild Value as an explicit copy of Name, except while SetValue is
 * writing the name itself. SetValue only accepts non-blank explicit values and writes them to
 * OwnerModel.Name. HandleValueChanged mirrors Value into CurrentValue as a string. Setting
 * HasBeenRenamed writes a "HasBeenRenamed" composer extension on certain asset visuals and on
 * collections.
 */
using System;
using System.Linq;
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.Presentation.Model.ComposerExtensions;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.Model.Common;


namespace SellaNex.Composer.Common
{
    public class DesignNamePropertyVM : DesignCompositePropertyVM
    {
        // Constructors and Destructors

        public DesignNamePropertyVM(SellaNex.ServicesLocator.Interfaces.IIFWServicesLocator refServicesLocator, CompositeModel refOwnerModel, DesignPropertyDefinitionVM refDefinition)
            : base(refServicesLocator, refOwnerModel, refDefinition)
        {

        }



        // Protected Methods
        protected void OnNameChanged(object sender, SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<string> args)
        {
            // Skipped while SetValue is assigning the name, so that write does not rebuild Value.
            if (!m_bIgnoreNameChanges)
            {
                UpdateValue();
            }
        }

        protected bool m_bIgnoreNameChanges = false;
        protected bool m_bIgnoreValueChanges = false;

        protected bool m_refHasBeenRenamed = false;
        public bool HasBeenRenamed
        {
            get
            {
                return m_refHasBeenRenamed;
            }
            // Only a real change calls HandleHasBeenRenamedChanged, and it does so before the
            // notification.
            set
            {
                bool refOldValue = m_refHasBeenRenamed;

                if (m_refHasBeenRenamed != value)
                {
                    m_refHasBeenRenamed = value;

                    HandleHasBeenRenamedChanged(refOldValue, m_refHasBeenRenamed);

                    NotifyPropertyChanged("HasBeenRenamed");
                }
            }
        }
        /// <summary>
        /// An AssetModel is tagged only when its Visual is one of the six listed kinds, while a
        /// CollectionModel is always tagged. The first "HasBeenRenamed" extension is updated, or a
        /// new one is added, holding "True" or "False". Owners of any other type are left
        /// unchanged.
        /// </summary>
        protected void HandleHasBeenRenamedChanged(bool oldValue, bool newValue)
        {
            //change the composer extension only if visual model
            if (OwnerModel is AssetModel)
            {
                var refElementModel = OwnerModel as AssetModel;

                //only for the kit controls
                if (refElementModel.Visual == "Button" || refElementModel.Visual == "ImageButton" ||
                    refElementModel.Visual == "ToggleButton" ||  refElementModel.Visual == "ImageToggleButton"
                    || refElementModel.Visual == "DefaultText" || refElementModel.Visual == "DefaultRichText")
                {
                    var currentCE = refElementModel.ComposerExtensions.Where(item => item.Name == "HasBeenRenamed").FirstOrDefault();
                    if (currentCE != null)
                    {
                        currentCE.Value = newValue.ToString();
                    }
                    else
                    {
                        refElementModel.ComposerExtensions.Add(new ComposerExtensionModel()
                        {
                            Name = "HasBeenRenamed",
                            Value = newValue.ToString()
                        });
                    }
                }
            }
            else if (OwnerModel is SellaNex.Presentation.Model.Visuals.CollectionModel)
            {
                var refElementModel = OwnerModel as CollectionModel;
                {
                    var currentCE = refElementModel.ComposerExtensions.Where(item => item.Name == "HasBeenRenamed").FirstOrDefault();
                    if (currentCE != null)
                    {
                        currentCE.Value = newValue.ToString();
                    }
                    else
                    {
                        refElementModel.ComposerExtensions.Add(new ComposerExtensionModel()
                        {
                            Name = "HasBeenRenamed",
                            Value = newValue.ToString()
                        });
                    }
                }
            }
        }

        protected override void HandleOwnerModelChanged(CompositeModel refOldValue, CompositeModel refNewValue)
        {
            // The base handler runs first, then the NameChanged subscription moves from the old
            // owner to the new one.
            base.HandleOwnerModelChanged(refOldValue, refNewValue);

            if (refOldValue != null)
            {
                refOldValue.NameChanged -= this.OnNameChanged;
            }

            if (refNewValue != null)
            {
                refNewValue.NameChanged += this.OnNameChanged;
            }


            UpdateValue();
        }
        protected override void HandleDefinitionChanged(DesignNamedValueDefinitionVM refOldValue, DesignNamedValueDefinitionVM refNewValue)
        {
            base.HandleDefinitionChanged(refOldValue, refNewValue);

            UpdateValue();
        }

        protected override void HandleValueChanged(DesignValueVM refOldValue, DesignValueVM refNewValue)
        {
            base.HandleValueChanged(refOldValue, refNewValue);

            // A string held in an explicit value becomes CurrentValue. A non-string explicit value
            // gives null through the "as" cast, and any other value gives "".
            if (refNewValue != null && refNewValue is DesignExplicityValueVM)
            {
                CurrentValue = (refNewValue as DesignExplicityValueVM).ExplicitValue as string;
            }
            else
            {
                CurrentValue = "";
            }
        }

        protected void UpdateValue()
        {
            if (OwnerModel != null)
            {
                m_bIgnoreValueChanges = true;
                // A new explicit value is built on every refresh, even when the name is unchanged.
                Value = new DesignExplicityValueVM(OwnerModel.Name);
                m_bIgnoreValueChanges = false;
            }
            else
                Value = null;
        }

        // Overridden behaviors

        public override void SetValue(DesignValueVM refProperty)
        {
            // Null, empty or whitespace names and non-explicit values are ignored, so "  " leaves
            // both Value and the name untouched. Value is set before Name, and NameChanged is
            // suppressed during the write.
            if (CheckValueValid(refProperty) && OwnerModel != null)
            {
                m_bIgnoreNameChanges = true;
                if (refProperty is DesignExplicityValueVM)
                {
                    if((refProperty as DesignExplicityValueVM).ExplicitValue!=null && !string.IsNullOrWhiteSpace((refProperty as DesignExplicityValueVM).ExplicitValue.ToString()))
                    {
                        this.Value = refProperty;
                        OwnerModel.Name = (refProperty as DesignExplicityValueVM).ExplicitValue.ToString();
                    }
                }

                m_bIgnoreNameChanges = false;
            }
        }

        public override void PerformPropertyRemoving()
        {
            throw new Exception("Cannot remove this property.");
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
