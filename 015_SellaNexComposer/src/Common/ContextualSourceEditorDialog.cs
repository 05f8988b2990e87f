using System;

using SellaNex.Presentation.Model.Common;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Common.Workspace.Panels;

using SellaNex.ServicesLocator.Interfaces;

using System.ComponentModel.Composition;
using SellaNex.Composer.Extensibility.Attributes;

namespace SellaNex.Composer.Common
{
    /// <summary>
    /// Allows to edit a <see cref="ContextualSourceEditor"/> that doesn't produce a Syncope
    /// For example, it allows to edit an image or a video's source
    /// </summary>
    [Export(typeof(IPanel))]
    [AssociatedPerspective(Perspective = ".NET")]
    [AssociatedPerspective(Perspective = "HTML")]
    public class ContextualSourceEditorDialog : AbstractPanel
    {
        #region Properties members

        private string m_refName = "Content selection";

        /// <summary>
        /// Panel's name
        /// </summary>
        public override string Name
        {
            get
            {
                return this.m_refName;
            }
        }

        protected void SetName(string value)
        {
            this.m_refName = value;
            NotifyPropertyChanged("Name");
        }

        protected ISourcePropertyEditor m_refSourceEditor = null;

        /// <summary>
        /// SyncopeEditor corresponding to the selection
        /// </summary>
        public ISourcePropertyEditor SourceEditor
        {
            get { return this.m_refSourceEditor; }
            set
            {
                // The old editor is captured before the field is overwritten so
                // HandleSourceEditorChanged can release its reference.
                ISourcePropertyEditor refOldValue = this.m_refSourceEditor;

                if (this.m_refSourceEditor != value)
                {
                    this.m_refSourceEditor = value;
                    HandleSourceEditorChanged(refOldValue, this.m_refSourceEditor);
                    NotifyPropertyChanged("SourceEditor");
                }
            }
        }
        /// <summary>
        /// Releases the reference key taken on the previous editor and takes the same key on the
        /// new one, so each editor holds at most one reference from this panel. Setting null only
        /// releases and keeps the last panel name.
        /// </summary>
        protected virtual void HandleSourceEditorChanged(ISourcePropertyEditor refOldValue, ISourcePropertyEditor refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.RemoveReference("CSED_HSEC");
            }
            if (refNewValue != null)
            {
                refNewValue.AddReference("CSED_HSEC");

                // For example a SourceTypeName of "Image" gives the panel name "Image selection".
                string strPanelName = string.Format("{0} selection", refNewValue.SourceTypeName);
                SetName(strPanelName);
            }
        }

        #endregion Properties members

        #region Ctor/Cctor members

        static ContextualSourceEditorDialog()
        {
        }

        public ContextualSourceEditorDialog()
        {
        }

        #endregion Ctor/Cctor members

        #region Handlers

        /// <summary>
        /// Handles IsVisible changes
        /// </summary>
        /// <param name="refOldValue">Old IsVisible value</param>
        /// <param name="refNewValue">New IsVisible value</param>
        protected override void HandleIsVisibleChanged(bool refOldValue, bool refNewValue)
        {
            base.HandleIsVisibleChanged(refOldValue, refNewValue);

            // Hiding the panel drops the editor, which releases its reference; reopening always
            // goes through Open, which sets a fresh editor.
            if (refNewValue == false)
            {
                SourceEditor = null;
            }
        }

        #endregion Handlers

        #region IIFWService's implementation

        /// <summary>
        /// Load the service
        /// </summary>
        /// <param name="services">The services locator</param>
        public override void Load(IIFWServicesLocator services)
        {
            base.Load(services);
            
            // Open relies on this static instance; until Load runs, Open does nothing.
            _instance = this;
            
            // Without a selection service the panel is never closed by selection changes, only by
            // hiding it directly.
            if (ServicesLocator.HasService<ISelectionService>())
            {
                ISelectionService refService = ServicesLocator.Resolve<ISelectionService>();
                refService.SelectionChanged += OnSelectionServiceSelectionChanged;
            }
        }

        #endregion IIFWService's implementation

        #region IPanel's implementation

        /// <summary>
        /// Set the default settings values
        /// </summary>
        public override void SetDefaultSettingsValues()
        {
            this.Settings.MinWidth = 200d;
            this.Settings.MinHeight = 300d;
            this.Settings.Width = 300d;
            this.Settings.Height = 400d;
            this.Settings.Zone = Workspace.Settings.PanelZone.Floating;
        }

        /// <summary>
        /// Update the settings from an older version
        /// </summary>
        /// <param name="panelSettings">The settings to upgrade</param>
        /// <param name="fromVersion">The settings version</param>
        /// <param name="toVersion">The settings version to obtain</param>
        public override void UpgradeSettings(Workspace.Settings.PanelSettings panelSettings, int fromVersion, int toVersion)
        {
        }

        #endregion IPanel's implementation
        
        #region helper methods

        /// <summary>
        /// Selection service's selection changed handler
        /// </summary>
        /// <param name="sender">Object raising the event</param>
        /// <param name="args">Event's arguments</param>
        private void OnSelectionServiceSelectionChanged(object sender, EventArgs args)
        {
            // Any selection change closes the panel, and HandleIsVisibleChanged then clears
            // SourceEditor.
            IsVisible = false;
        }

        #endregion

        #region helper members

        private static ContextualSourceEditorDialog _instance = null;

        /// <summary>
        /// Open the 'viewer/editor'
        /// </summary>
        /// <param name="editor">The editor corresponding to the new selection</param>
        public static void Open(ISourcePropertyEditor editor)
        {
            // Calls made before the panel is loaded are silently ignored.
            if (_instance != null)
            {
                // The editor is assigned before the panel is shown, so the name and content are
                // already set when it appears.
                _instance.SourceEditor = editor;
                _instance.IsVisible = true;
            }
        }

        #endregion helper members
    }
}
