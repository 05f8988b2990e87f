/*
 * List box for resources of one named type, with its labels and commands supplied through bindable
 * dependency properties. Setting ResourceTypeName derives the read-only BrowseToLabel and
 * GuidanceText strings, which only this class and its subclasses can write. Assigning
 * SourcePropertyEditor subscribes to that editor's ResourceImported event, and each import passes
 * CloseContainerCommand on to IFWCommandHelper.RaiseCommand. UseGuidance, ImportNewResourceCommand
 * and CornerRadius only store their values, and their change hooks are empty virtual methods.
 */
using SellaNex.Composer.Common;
using SellaNex.Composer.Utilities;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Common;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using SellaNex.Commands;
using System.Windows.Interactivity;

namespace SellaNex.Composer.Controls
{
    public class MiniContentLibrary : ListBox
    {
        #region ResourceTypeName

        /// <summary>
        /// The default is an empty string, so both labels stay at their null defaults until a
        /// non-blank name is assigned. The callback fires only on an actual value change.
        /// </summary>
        public static readonly DependencyProperty ResourceTypeNameProperty = DependencyProperty.Register("ResourceTypeName", typeof(string), typeof(MiniContentLibrary), new FrameworkPropertyMetadata(string.Empty, OnResourceTypeNameChanged));
        public string ResourceTypeName
        {
            get { return (string)GetValue(ResourceTypeNameProperty); }
            set { SetValue(ResourceTypeNameProperty, value); }
        }
        private static void OnResourceTypeNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var miniContentLibrary = (MiniContentLibrary)d;
            var oldResourceTypeName = (string)e.OldValue;
            var newResourceTypeName = miniContentLibrary.ResourceTypeName;
            miniContentLibrary.OnResourceTypeNameChanged(oldResourceTypeName, newResourceTypeName);
        }
        /// <summary>
        /// Null or whitespace-only names are ignored and both labels keep their current text, so
        /// clearing the name does not clear previously derived labels.
        /// </summary>
        protected virtual void OnResourceTypeNameChanged(string oldResourceTypeName, string newResourceTypeName)
        {            
            if (!string.IsNullOrWhiteSpace(newResourceTypeName)) {
                string resourceTypeNameTmp;
                // Single words are lowercased while multi-word names keep their casing. "Image"
                // gives "Browse to image" and "No image available.", but "Video Clip" splits into
                // two parts and gives "Browse to Video Clip". Only the space character splits, so
                // a name containing a tab but no space counts as one word and is lowercased.
                if(newResourceTypeName.Split(' ').Length > 1) resourceTypeNameTmp = newResourceTypeName;
                else resourceTypeNameTmp = newResourceTypeName.ToLowerInvariant();
                // Both labels are written through the protected key setters, because the
                // properties are read-only to outside code.
                SetBrowseToLabel(string.Format("Browse to {0}", resourceTypeNameTmp));
                SetGuidanceText(string.Format("No {0} available.", resourceTypeNameTmp));
            }
        }

        #endregion ResourceTypeName

        #region UseGuidance

        /// <summary>
        /// Stored for bindings only; neither the property nor its empty change hook alters the
        /// list's behaviour in this class.
        /// </summary>
        public static readonly DependencyProperty UseGuidanceProperty = DependencyProperty.Register("UseGuidance", typeof(bool), typeof(MiniContentLibrary), new FrameworkPropertyMetadata(false, OnUseGuidanceChanged));
        public bool UseGuidance
        {
            get { return (bool)GetValue(UseGuidanceProperty); }
            set { SetValue(UseGuidanceProperty, value); }
        }
        private static void OnUseGuidanceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var miniContentLibrary = (MiniContentLibrary)d;
            var oldUseGuidance = (bool)e.OldValue;
            var newUseGuidance = miniContentLibrary.UseGuidance;
            miniContentLibrary.OnUseGuidanceChanged(oldUseGuidance, newUseGuidance);
        }
        protected virtual void OnUseGuidanceChanged(bool oldUseGuidance, bool newUseGuidance)
        {
        } 

        #endregion UseGuidance

        #region ImportNewResourceCommand

        /// <summary>
        /// Kept for bindings only; nothing in this class executes it, and its change hook is empty.
        /// </summary>
        public static readonly DependencyProperty ImportNewResourceCommandProperty = DependencyProperty.Register("ImportNewResourceCommand", typeof(IFWCommand), typeof(MiniContentLibrary), new FrameworkPropertyMetadata(null, OnImportNewResourceCommandChanged));
        public IFWCommand ImportNewResourceCommand
        {
            get { return (IFWCommand)GetValue(ImportNewResourceCommandProperty); }
            set { SetValue(ImportNewResourceCommandProperty, value); }
        }
        private static void OnImportNewResourceCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var miniContentLibrary = (MiniContentLibrary)d;
            var oldImportNewResourceCommand = (IFWCommand)e.OldValue;
            var newImportNewResourceCommand = miniContentLibrary.ImportNewResourceCommand;
            miniContentLibrary.OnImportNewResourceCommandChanged(oldImportNewResourceCommand, newImportNewResourceCommand);
        }
        protected virtual void OnImportNewResourceCommandChanged(IFWCommand oldImportNewResourceCommand, IFWCommand newImportNewResourceCommand)
        {
        } 

        #endregion ImportNewResourceCommand
        
        #region CloseContainerCommand

        /// <summary>
        /// Unlike the import command, this is typed as ICommand. It is handed to
        /// IFWCommandHelper.RaiseCommand whenever the source editor reports an import, and if it is
        /// null at that moment the helper receives null.
        /// </summary>
        public static readonly DependencyProperty CloseContainerCommandProperty = DependencyProperty.Register("CloseContainerCommand", typeof(ICommand), typeof(MiniContentLibrary), new FrameworkPropertyMetadata(null, OnCloseContainerCommandChanged));
        public ICommand CloseContainerCommand
        {
            get { return (ICommand)GetValue(CloseContainerCommandProperty); }
            set { SetValue(CloseContainerCommandProperty, value); }
        }
        private static void OnCloseContainerCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var miniContentLibrary = (MiniContentLibrary)d;
            var oldCloseContainerCommand = (ICommand)e.OldValue;
            var newCloseContainerCommand = miniContentLibrary.CloseContainerCommand;
            miniContentLibrary.OnCloseContainerCommandChanged(oldCloseContainerCommand, newCloseContainerCommand);
        }
        protected virtual void OnCloseContainerCommandChanged(ICommand oldCloseContainerCommand, ICommand newCloseContainerCommand)
        {
        } 

        #endregion CloseContainerCommand
        
        #region BrowseToLabel

        /// <summary>
        /// The key stays private, so outside code and bindings can read the label but only
        /// SetBrowseToLabel can change it. The value stays null until ResourceTypeName is set to a
        /// non-blank name.
        /// </summary>
        private static readonly DependencyPropertyKey BrowseToLabelPropertyKey = DependencyProperty.RegisterReadOnly("BrowseToLabel", typeof(string), typeof(MiniContentLibrary), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty BrowseToLabelProperty = BrowseToLabelPropertyKey.DependencyProperty;
        public string BrowseToLabel
        {
            get { return (string)GetValue(BrowseToLabelProperty); }
        }
        protected void SetBrowseToLabel(string value)
        {
            SetValue(BrowseToLabelPropertyKey, value);
        }

        #endregion BrowseToLabel
        
        #region GuidanceText

        /// <summary>
        /// Follows the same read-only pattern as BrowseToLabel; the text is the "No ... available."
        /// sentence built in OnResourceTypeNameChanged.
        /// </summary>
        private static readonly DependencyPropertyKey GuidanceTextPropertyKey = DependencyProperty.RegisterReadOnly("GuidanceText", typeof(string), typeof(MiniContentLibrary), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty GuidanceTextProperty = GuidanceTextPropertyKey.DependencyProperty;
        public string GuidanceText
        {
            get { return (string)GetValue(GuidanceTextProperty); }
        }
        protected void SetGuidanceText(string value)
        {
            SetValue(GuidanceTextPropertyKey, value);
        }

        #endregion GuidanceText

        #region CornerRadius

        /// <summary>
        /// The default is a zero radius on all corners. The change hook does nothing here, so the
        /// value matters only to bindings or a template that read it.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(MiniContentLibrary), new FrameworkPropertyMetadata(new CornerRadius(0), OnCornerRadiusChanged));
        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }
        private static void OnCornerRadiusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var miniContentLibrary = (MiniContentLibrary)d;
            var oldCornerRadius = (CornerRadius)e.OldValue;
            var newCornerRadius = miniContentLibrary.CornerRadius;
            miniContentLibrary.OnCornerRadiusChanged(oldCornerRadius, newCornerRadius);
        }
        protected virtual void OnCornerRadiusChanged(CornerRadius oldCornerRadius, CornerRadius newCornerRadius)
        {
        }

        #endregion CornerRadius

        #region SourcePropertyEditor

        public static readonly DependencyProperty SourcePropertyEditorProperty = DependencyProperty.Register("SourcePropertyEditor", typeof(SourcePropertyEditor), typeof(MiniContentLibrary), new FrameworkPropertyMetadata(null, OnSourcePropertyEditorChanged));
        public SourcePropertyEditor SourcePropertyEditor
        {
            get { return (SourcePropertyEditor)GetValue(SourcePropertyEditorProperty); }
            set { SetValue(SourcePropertyEditorProperty, value); }
        }
        private static void OnSourcePropertyEditorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var miniContentLibrary = (MiniContentLibrary)d;
            var oldSourcePropertyEditor = (SourcePropertyEditor)e.OldValue;
            var newSourcePropertyEditor = miniContentLibrary.SourcePropertyEditor;
            miniContentLibrary.OnSourcePropertyEditorChanged(oldSourcePropertyEditor, newSourcePropertyEditor);
        }
        /// <summary>
        /// Unsubscribing from the old editor before subscribing to the new one keeps one
        /// subscription at a time, so an import in an editor that is no longer assigned does not
        /// reach CloseContainerCommand. The handler stays attached until this property changes
        /// again; unloading the list does not detach it.
        /// </summary>
        protected virtual void OnSourcePropertyEditorChanged(SourcePropertyEditor oldSourcePropertyEditor, SourcePropertyEditor newSourcePropertyEditor)
        {
            if (oldSourcePropertyEditor != null)
                oldSourcePropertyEditor.ResourceImported -= OnResourceImported;
            if (newSourcePropertyEditor != null)
                newSourcePropertyEditor.ResourceImported += OnResourceImported;
        }
            
        /// <summary>
        /// The event arguments are not inspected; the helper gets a null command parameter and this
        /// control in both remaining arguments.
        /// </summary>
        protected void OnResourceImported(object sender, EventArgs e)
        {
            IFWCommandHelper.RaiseCommand(CloseContainerCommand, null, this, this);
        }

        #endregion SourcePropertyEditor
    }
}
