using SellaNex.Composer.Common;
using SellaNex.ServicesLocator.Interfaces;
using System;
using System.ComponentModel;

namespace SellaNex.Composer.Extensibility.Interfaces
{
    /// <summary>
    /// Represents an editor used by plugging part of the designer framework.
    /// </summary>
    public interface ICustomEditor : IEditor, INotifyPropertyChanged
    {
        #region Properties

        /// <summary>
        /// Gets the label of the edited element.
        /// </summary>
        String Label { get; }

        /// <summary>
        /// Gets the description of the edited element.
        /// </summary>
        String Description { get; }
        #endregion
    }

    /// <summary>
    /// Type of dialog.
    /// </summary>
    public enum DialogTypes
    {
        /// <summary>
        /// The numeric values are explicit so that persisted or bound values keep their meaning if
        /// members are reordered; eNone shows no standard buttons.
        /// </summary>
        eNone = 0,
        /// <summary>
        /// eOkCancel pairs with the Ok and Cancel commands and their labels on IDialog.
        /// </summary>
        eOkCancel = 1,
        /// <summary>
        /// eDone pairs with the Done command and Done_Label on IDialog.
        /// </summary>
        eDone = 2
    };

    /// <summary>
    /// Represents a dialog window inside an EditOverlay.
    /// Autonomous IDialog
    /// </summary>
    public interface IDialog : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Gets the Title of the Dialog to be used by the Wizard's viewmodel.
        /// </summary>
        String Title { get; }

        /// <summary>
        /// Gets the type of Dialog to be used by the Wizard's viewmodel.
        /// </summary>
        /// <seealso cref="DialogTypes"/>
        DialogTypes DialogType { get; }

        /// <summary>
        /// Event raised when the close is requested
        /// </summary>
        event EventHandler CloseRequested;

        /// <summary>
        /// OK button
        /// </summary>
        SellaNex.MVVM.ViewModel.IFWDelegateCommand Ok { get; }
        /// <summary>
        /// Cancel button
        /// </summary>
        SellaNex.MVVM.ViewModel.IFWDelegateCommand Cancel { get; }
        /// <summary>
        /// Done button
        /// </summary>
        SellaNex.MVVM.ViewModel.IFWDelegateCommand Done { get; }

        /// <summary>
        /// The OK label.
        /// </summary>
        String OK_Label { get; }
        /// <summary>
        /// The Cancel label.
        /// </summary>
        String Cancel_Label { get; }
        /// <summary>
        /// The Done label.
        /// </summary>
        String Done_Label { get; }

        /// <summary>
        /// Initiate the dialog close process.
        /// </summary>
        void Close();
    }

    /// <summary>
    /// Represents a trigger editor with an extended interface 
    /// in order to accept a trigger design injection.
    /// </summary>
    public interface ITriggerEditor : ICustomEditor, IEditor, INotifyPropertyChanged
    {
        /// <summary>
        /// Initialize the editor.
        /// </summary>
        /// <param name="refDesignComposite">The composite to get descriptions from.</param>
        /// <param name="refDesignTrigger">Design trigger.</param>
        void Initialize(AbstractDesignCompositeVM refDesignComposite, DesignTriggerVM refDesignTrigger);
    }

    /// <summary>
    /// Represents an action editor extension with an extended interface 
    /// in order to accept an action design injection.
    /// </summary>
    public interface IActionEditor : ICustomEditor, IEditor, INotifyPropertyChanged
    {
        /// <summary>
        /// Gets the extension of this action editor.
        /// </summary>
        IActionEditorExtension Extension { get; }

        /// <summary>
        /// Initialize the editor.
        /// </summary>
        /// <param name="refDesignComposite">The composite to get descriptions from.</param>
        /// <param name="refDesignAction">Design action.</param>
        void Initialize(AbstractDesignCompositeVM refDesignComposite, DesignActionVM refDesignAction);
    }

    /// <summary>
    /// Represents a Converter editor with an extended interface
    /// in order to accept a converter design injection.
    /// </summary>
    /// <remarks>
    /// Usually, <see cref="IConverterEditor"/> might not be needed, as <see cref="IActionEditor"/>s
    /// use Binding Editors for designing inputs and outputs. That is not the case of this interface
    /// that might be used in 2 cases: by Converter <see cref="IActionEditor"/>s for designing their
    /// converter remotely or with <see cref="IBinderEditor"/>s in picky conditions.
    /// </remarks>
    public interface IConverterEditor : ICustomEditor, IEditor, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Called before the editor is shown, with the converter binding value to design; since the
        /// interface is IDisposable, the caller disposes the editor when editing ends.
        /// </summary>
        void Initialize(DesignConverterBindingValueVM refConverter);
    }

    /// <summary>
    /// Represents an edition dialog UserControl that can use an extended interface
    /// in order to support an asset injection.
    /// </summary>
    public interface IActionEditorExtension : IEditor, INotifyPropertyChanged, IDisposable
    {
        #region Initialization

        /// <summary>
        /// Initializes the extension for an <paramref name="refDesignAction"/> in a <paramref name="refDesignComposite"/>.
        /// </summary>
        /// <param name="refServicesLocator">The service locator to work with.</param>
        /// <param name="refDesignComposite">The composition to work with.</param>
        /// <param name="refDesignAction">The action to work with.</param>
        void Initialize(IIFWServicesLocator refServicesLocator, AbstractDesignCompositeVM refDesignComposite, DesignActionVM refDesignAction);
        #endregion

        #region Editor client services

        /// <summary>
        /// Gets or sets a reference to the Binding client tool.
        /// </summary>
        BindingServiceClientVM BindingServiceClient { get; set; } 
        #endregion

        /// <summary>
        /// The view type chosen for named values in this extension; a setter is exposed so the
        /// hosting editor can switch it after Initialize.
        /// </summary>
        NamedValueViewTypes ViewType
        {
            get;
            set;
        }
    }
}
