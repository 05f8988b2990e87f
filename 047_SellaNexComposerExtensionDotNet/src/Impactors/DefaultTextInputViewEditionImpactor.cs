/*
 * Shows the password replacement character editor and its display-time editor only while the text
 * input's password mode is enabled. Initialize subscribes to the asset model's VisualChanged event
 * and to the "View/IsPasswordModeEnabled" property. Both handlers call UpdatePasswordDependencies,
 * which also runs once at the end of Initialize. Clear detaches both handlers before it drops its
 * references.
 */
using SellaNex.Assets.Inputs.InputViews;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Interfaces;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Visuals;

namespace SellaNex.Composer.Extension.DotNet.Impactors
{
    public class DefaultTextInputViewEditionImpactor : IPropertiesViewImpactor
    {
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

        public DesignPropertyVM PasswordProperty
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
                refAssetModel.VisualChanged += OnVisualChanged;
            }

            // The lookup key and the RemoveReference key must stay the same string.
            this.PasswordProperty = Composite.GetPropertyForBindingPath("View/IsPasswordModeEnabled", "DTIVEI_I");
            if (null != PasswordProperty)
            {
                this.PasswordProperty.ValueChanged += OnPasswordValueChanged;
                this.PasswordProperty.RemoveReference("DTIVEI_I");
            }

            // This runs even when the password property was not found, because the update method
            // checks it again.
            UpdatePasswordDependencies();
        }

        public void Clear()
        {
            // This guard lets Clear run before Initialize or twice; the model is needed to detach
            // VisualChanged, so it comes before Composite is set to null.
            if (Composite != null)
            {
                AssetModel refAssetModel = Composite.Model as AssetModel;
                if (null != refAssetModel)
                {
                    refAssetModel.VisualChanged -= OnVisualChanged;
                }
            }

            this.Composite = null;
            this.PropertiesView = null;

            if (null != PasswordProperty)
            {
                this.PasswordProperty.ValueChanged -= OnPasswordValueChanged;
                this.PasswordProperty = null;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Any visual change reruns the same update, whatever its arguments carry.
        /// </summary>
        private void OnVisualChanged(object sender, IFWPropertyChangedEventArgs<string> args)
        {
            UpdatePasswordDependencies();
        }

        private void OnPasswordValueChanged(object sender, IFWPropertyChangedEventArgs<DesignValueVM> args)
        {
            UpdatePasswordDependencies();
        }

        // Helpers
        private void UpdatePasswordDependencies()
        {
            AssetModel refAssetModel = Composite.Model as AssetModel;
            // Nothing changes unless the model is an AssetModel and the password property exists.
            // The cast requires a boolean value.
            if (null != refAssetModel && this.PasswordProperty != null)
            {
                bool isPassword = (bool)this.PasswordProperty.CurrentValue;

                // Both editors share one flag: password mode on shows both, off hides both. Unlike
                // the regex handling in the DCVM impactor, stored values are left untouched.
                bool visible = isPassword;

                NamedValueViewVM passwordReplacementChar = this.PropertiesView.GetPropertyEditor("PasswordReplacementChar");
                if (passwordReplacementChar != null)
                {
                    passwordReplacementChar.IsVisible = visible;
                }

                NamedValueViewVM passwordReplacementCharDisplayTime = this.PropertiesView.GetPropertyEditor("PasswordReplacementCharDisplayTime");
                if (passwordReplacementCharDisplayTime != null)
                {
                    passwordReplacementCharDisplayTime.IsVisible = visible;
                }
            }
        }
        #endregion
    }
}
