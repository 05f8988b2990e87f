/*
 * Hosts the rich-text editor for a properties section and owns it: this class creates, replaces
 * and disposes each RichTextEditorVM it holds. Each UpdateEditors call rebuilds the editor from
 * the provider's design-local composite. A runtime instance whose model is outside a template
 * context gets a fresh editor bound to that instance and to the PropertiesView; the other checked
 * cases clear it. Every replacement goes through the RichTextEditor setter, whose change hook
 * disposes the outgoing editor, so swapping or clearing the property is how editors are released.
 */
using SellaNex.Assets.Composites;
using SellaNex.Composer.Common;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.SystemCore;

namespace SellaNex.Composer.Extension.DotNet.Sections
{
    /// <summary>
    /// RichText section editor view model
    /// </summary>
    public class RichTextSectionEditorVM : SellaNex.Composer.Common.PropertiesSectionEditorVM
    {

        /// <summary>
        /// RichText editor view model hosted by this editor view model
        /// </summary>
        public SellaNex.Composer.Extension.DotNet.RichTextEditorVM RichTextEditor
        {
            get
            {
                return m_refRichTextEditor;
            }
            set
            {
                SellaNex.Composer.Extension.DotNet.RichTextEditorVM refOldValue = m_refRichTextEditor;
                // The overridable ValidateRichTextEditorChange decides whether the change goes
                // ahead. With the default, assigning the instance already held does nothing: no
                // dispose and no notifications.
                if (ValidateRichTextEditorChange(refOldValue, value))
                {
                    m_refRichTextEditor = value;
                    // The old editor is disposed here, before PropertyChanged and
                    // RichTextEditorChanged fire, so handlers of either receive an outgoing editor
                    // that has already been disposed.
                    HandleRichTextEditorVMChanged(refOldValue, m_refRichTextEditor);
                    NotifyPropertyChanged("RichTextEditor");
                    RaiseRichTextEditorChanged(refOldValue, m_refRichTextEditor);
                }
            }
        }

        // Backing field declaration
        protected SellaNex.Composer.Extension.DotNet.RichTextEditorVM m_refRichTextEditor;

        /// <summary>
        /// Event raised when the <see cref="RichTextSectionEditorVM.RichTextEditor"/> property is changed
        /// </summary>
        public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<SellaNex.Composer.Extension.DotNet.RichTextEditorVM> RichTextEditorChanged;

        /// <summary>
        /// Raise the <see cref="RichTextSectionEditorVM.RichTextEditorChanged"/> event
        /// </summary>
        protected void RaiseRichTextEditorChanged(SellaNex.Composer.Extension.DotNet.RichTextEditorVM refOldValue, SellaNex.Composer.Extension.DotNet.RichTextEditorVM refNewValue)
        {
            // Copying the delegate to a local keeps the null check and the call on the same
            // invocation list, even if a handler is removed in between.
            var evt = RichTextEditorChanged;
            if (null != evt)
            {
                evt(this, new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<SellaNex.Composer.Extension.DotNet.RichTextEditorVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Verify if the new <see cref="RichTextSectionEditorVM.RichTextEditor"/> is different and should be set
        /// </summary>
        protected virtual bool ValidateRichTextEditorChange(SellaNex.Composer.Extension.DotNet.RichTextEditorVM refOldValue, SellaNex.Composer.Extension.DotNet.RichTextEditorVM refRequestedValue)
        {
            // Default rule: change only when the requested value differs from the held one under
            // !=. For example, null to null is refused.
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RichTextSectionEditorVM"/> class
        /// </summary>
        public RichTextSectionEditorVM()
        {
        }

        /// <summary>
        /// Response to the RichTextEditorVM change event
        /// </summary>
        protected virtual void HandleRichTextEditorVMChanged(SellaNex.Composer.Extension.DotNet.RichTextEditorVM refOldValue, SellaNex.Composer.Extension.DotNet.RichTextEditorVM refNewValue)
        {
            // The old value is null on the first assignment, when there is nothing to release yet.
            if (null != refOldValue)
            {
                refOldValue.Dispose();
            }
        }

        /// <summary>
        /// PropertiesView editors have changed, need to update view model
        /// </summary>
        protected override void UpdateEditors()
        {
            base.UpdateEditors();

            // Only a DesignLocalCompositeVM provider can yield a runtime instance; any other
            // provider, or none, clears the editor.
            if (null != PropertiesProvider && PropertiesProvider is SellaNex.Composer.Common.DesignLocalCompositeVM)
            {
                var compositeVm = PropertiesProvider as SellaNex.Composer.Common.DesignLocalCompositeVM;
                if (null != compositeVm && null != compositeVm.Definition)
                {
                    // Without a runtime instance there is nothing for the rich-text editor to bind
                    // to, so the editor is cleared.
                    if (null != (compositeVm.Definition as SellaNex.Composer.Common.DesignLocalCompositeDefinitionVM).RuntimeInstanceId)
                    {
                        SellaNex.Presentation.Model.Visuals.AssetModel assetModel = (compositeVm.Definition as SellaNex.Composer.Common.DesignLocalCompositeDefinitionVM).Model as SellaNex.Presentation.Model.Visuals.AssetModel;

                        if (null != assetModel)
                        {
                            // Models shown in a TemplateContext get no rich-text editor.
                            if (assetModel.VisualContext is SellaNex.Presentation.Model.Visuals.TemplateContext == false)
                            {
                                // A new editor is built on every refresh. Because it is a
                                // different reference, the setter disposes the previous one.
                                RichTextEditor = new RichTextEditorVM((compositeVm.Definition as SellaNex.Composer.Common.DesignLocalCompositeDefinitionVM).RuntimeInstanceId as IFWCompositeVM, this.PropertiesView);
                                return;
                            }
                            else
                            {
                                RichTextEditor = null;
                                return;
                            }
                        }

                    }
                    else
                    {
                        RichTextEditor = null;
                        return;
                    }
                }
                else
                {
                    RichTextEditor = null;
                    return;
                }
            }
            else
            {
                RichTextEditor = null;
            }
        }

        /// <summary>
        /// required for the memory release process
        /// </summary>
        public override void Dispose()
        {
            // Clearing through the setter disposes the hosted editor before the base class runs
            // its own release.
            RichTextEditor = null;
            base.Dispose();
        }
    }
}
