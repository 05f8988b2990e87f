/*
 * Keeps a text input's regex and keyboard editors in step with its "UseCustomRegex" and
 * "ForceKeyboard" flags, and rewrites their stored values when a feature is switched off.
 * Initialize subscribes to the asset model's DomainChanged event and to both flags' ValueChanged
 * events; every handler reruns UpdateDependencies. Clear detaches the same handlers before it
 * releases the references. Both flags are found by binding path under a key string, and
 * RemoveReference is called with the same key right after subscribing.
 */
using SellaNex.Assets.Inputs.InputViews;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Interfaces;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Visuals;

namespace SellaNex.Composer.Extension.DotNet.Impactors
{
    public class DefaultTextInputDCVMEditionImpactor : IPropertiesViewImpactor
    {
        #region Fields

        protected IFWKeyboardType m_refLastKeyboardType;

        protected bool m_bKeyboardTypeHasBeenShownAtLeastOnce;

        #endregion

        #region Properties

        public DesignLocalCompositeVM Composite
        {
            get;
            set;
        }

        public PropertiesViewVM PropertiesView
        {
            get;
            set;
        }

        public DesignPropertyVM UseCustomRegexProperty
        {
            get;
            set;
        }

        public DesignPropertyVM ForceKeyboardProperty
        {
            get;
            set;
        }

        #endregion

        #region IPropertiesViewImpactor Members

        public void Initialize(DesignLocalCompositeVM refComposite, PropertiesViewVM refPropertiesView)
        {
            this.Composite = refComposite;
            this.PropertiesView = refPropertiesView;

            // -------------- COMMON LOGIC --------------
            AssetModel refAssetModel = Composite.Model as AssetModel;
            if (null != refAssetModel)
            {
                refAssetModel.DomainChanged += OnDomainComponentChanged;
            }

            // The key passed to GetPropertyForBindingPath and the key passed to RemoveReference
            // are the same string; keep them equal if either one changes.
            this.UseCustomRegexProperty = Composite.GetPropertyForBindingPath("DomainComponent/UseCustomRegex", "DTIEI_I");
            if (null != UseCustomRegexProperty)
            {
                this.UseCustomRegexProperty.ValueChanged += OnUseCustomRegexValueChanged;
                this.UseCustomRegexProperty.RemoveReference("DTIEI_I");
            }

            this.ForceKeyboardProperty = Composite.GetPropertyForBindingPath("View/ForceKeyboard", "DTIEI_I");
            if (null != ForceKeyboardProperty)
            {
                this.ForceKeyboardProperty.ValueChanged += OnForceKeyboardValueChanged;
                this.ForceKeyboardProperty.RemoveReference("DTIEI_I");
            }

            // This runs even if neither flag was found; UpdateDependencies checks each flag
            // itself. It needs Composite and PropertiesView, which are set above.
            UpdateDependencies();
        }

        public void Clear()
        {
            // Composite may already be null, for example when Clear runs twice or before
            // Initialize, so the model is reached only through this guard.
            if (Composite != null)
            {
                AssetModel refAssetModel = Composite.Model as AssetModel;
                if (null != refAssetModel)
                {
                    // Detaching from DomainChanged needs Composite, so this happens before
                    // Composite is set to null below.
                    refAssetModel.DomainChanged -= OnDomainComponentChanged;
                }
            }

            this.Composite = null;
            this.PropertiesView = null;

            if (null != UseCustomRegexProperty)
            {
                this.UseCustomRegexProperty.ValueChanged -= OnUseCustomRegexValueChanged;
                this.UseCustomRegexProperty = null;
            }

            if (null != ForceKeyboardProperty)
            {
                this.ForceKeyboardProperty.ValueChanged -= OnForceKeyboardValueChanged;
                this.ForceKeyboardProperty = null;
            }
        }

        #endregion


        #region Private Methods

        /// <summary>
        /// Every domain change, flag change or keyboard change rebuilds both sections of
        /// UpdateDependencies.
        /// </summary>
        private void OnDomainComponentChanged(object sender, IFWPropertyChangedEventArgs<PropertyValueModel> args)
        {
            UpdateDependencies();
        }

        private void OnUseCustomRegexValueChanged(object sender, IFWPropertyChangedEventArgs<DesignValueVM> args)
        {
            UpdateDependencies();
        }

        private void OnForceKeyboardValueChanged(object sender, IFWPropertyChangedEventArgs<DesignValueVM> args)
        {
            UpdateDependencies();
        }

        // Helpers
        private void UpdateDependencies()
        {
            //REGEX
            AssetModel refAssetModel = Composite.Model as AssetModel;
            // Each section runs only when the model is an AssetModel and that section's flag was
            // found; the regex and keyboard sections are independent.
            if (null != refAssetModel && this.UseCustomRegexProperty != null)
            {
                bool useCustomRegex = (bool)this.UseCustomRegexProperty.CurrentValue;

                bool visible = useCustomRegex;

                NamedValueViewVM characterTypeRegEx = this.PropertiesView.GetPropertyEditor("CharacterTypeRegEx");
                if (characterTypeRegEx != null)
                {
                    // Turning the custom regex off also replaces the editor's value with a
                    // DesignDefaultValueVM before the editor is hidden.
                    if (!visible)
                    {
                        characterTypeRegEx.Editor.DesignNamedValue.SetValue(new DesignDefaultValueVM());
                    }
                    characterTypeRegEx.IsVisible = visible;
                }
            }

            //KEYBOARD
            if (null != refAssetModel && this.ForceKeyboardProperty != null)
            {
                bool forceKeyboard = (bool)this.ForceKeyboardProperty.CurrentValue;

                bool visible = forceKeyboard;

                // Keyboard
                NamedValueViewVM keyboardView = this.PropertiesView.GetPropertyEditor("Keyboard");
                if (null != keyboardView)
                {
                    // Worked cases: forced with UNDEFINED becomes ALPHANUMERIC; forced with any
                    // other type keeps that type; not forced is set to UNDEFINED and hidden. The
                    // cast requires EditionValue to be an IFWKeyboardType.
                    if (forceKeyboard)
                    {
                        if ((IFWKeyboardType)keyboardView.Editor.EditionValue == IFWKeyboardType.UNDEFINED)
                        {
                            keyboardView.Editor.DesignNamedValue.SetValue(new DesignExplicityValueVM(IFWKeyboardType.ALPHANUMERIC));
                        }
                    }
                    else
                    {
                        keyboardView.Editor.DesignNamedValue.SetValue(new DesignExplicityValueVM(IFWKeyboardType.UNDEFINED));
                    }

                    keyboardView.IsVisible = visible;
                }
            }
        }
        #endregion
    }
}
