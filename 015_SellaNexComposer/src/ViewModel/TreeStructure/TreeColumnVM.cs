using System;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Composer.Extensibility.Interfaces;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Composer.ViewModel.TreeStructure
{
    /// <summary>
    /// Base for tree-view column view models holding the column's position, title and column count.
    /// Subclasses react to changes through the virtual Handle hooks.
    /// </summary>
    public abstract class TreeColumnVM : IFWTreeViewModel
    {
        #region Inherited members

        /// <summary>
        /// Stores the Position for the TreeColumn
        /// </summary>
        protected int m_refPosition;
        /// <summary>
        /// Public Position property
        /// </summary>
        public int Position
        {
            get { return m_refPosition; }
            set
            {
                // The old value is captured before the store so the hook and the typed event get
                // both values. Setting an equal value raises nothing.
                int refOldValue = m_refPosition;
                if (m_refPosition != value)
                {
                    m_refPosition = value;
                    HandlePositionChanged(refOldValue, m_refPosition);
                    NotifyPropertyChanged("Position");
                    RaisePositionChanged(refOldValue, m_refPosition);
                }
            }
        }
        /// <summary>
        /// Declares an event to be fired when Position notification occurs
        /// </summary>
        public event IFWPropertyChangedEventHandler<int> PositionChanged;
        /// <summary>
        /// Method responsible for raising Position event.
        /// </summary>
        protected void RaisePositionChanged(int refOldValue, int refNewValue)
        {
            if (PositionChanged != null)
            {
                PositionChanged(this, new IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Stores the Title for the TreeColumn
        /// </summary>
        protected string m_refTitle;
        /// <summary>
        /// Public Title property
        /// </summary>
        public string Title
        {
            get { return m_refTitle; }
            set
            {
                // Title has no hook and no typed event; only the generic property notification is
                // raised.
                if (m_refTitle != value)
                {
                    m_refTitle = value;
                    NotifyPropertyChanged("Title");
                }
            }
        }

        /// <summary>
        /// Stores the ColumnsCount for the TreeColumn
        /// </summary>
        protected int m_refColumnsCount;
        /// <summary>
        /// Public ColumnsCount property
        /// </summary>
        public int ColumnsCount
        {
            get { return m_refColumnsCount; }
            set
            {
                int refOldValue = m_refColumnsCount;
                // No range check is made, so zero or negative counts are stored and announced like
                // any other value.
                if (m_refColumnsCount != value)
                {
                    m_refColumnsCount = value;
                    HandleColumnsCountChanged(refOldValue, m_refColumnsCount);
                    NotifyPropertyChanged("ColumnsCount");
                    RaiseColumnsCountChanged(refOldValue, m_refColumnsCount);
                }
            }
        }
        /// <summary>
        /// Declares an event to be fired when ColumnsCount notification occurs
        /// </summary>
        public event IFWPropertyChangedEventHandler<int> ColumnsCountChanged;
        /// <summary>
        /// Method responsible for raising ColumnsCount event.
        /// </summary>
        protected void RaiseColumnsCountChanged(int refOldValue, int refNewValue)
        {
            if (ColumnsCountChanged != null)
            {
                ColumnsCountChanged(this, new IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
            }


        }
        #endregion

        /// <summary>
        /// Called when Position changes.
        /// </summary>
        protected virtual void HandlePositionChanged(int refOldValue, int refNewValue) { }
        /// <summary>
        /// Called when ColumnsCount changes.
        /// </summary>
        protected virtual void HandleColumnsCountChanged(int refOldValue, int refNewValue) { }

        protected TreeColumnVM()
        {
            
        }
    }

    /// <summary>
    /// Column that hosts an ICustomEditor. It owns the editor: replacing it or disposing the column
    /// disposes the previous editor if it implements IDisposable.
    /// </summary>
    public class EditorTreeColumnVM : TreeColumnVM
    {

        #region Inherited members

        /// <summary>
        /// Stores the Editor for the Model
        /// </summary>
        protected ICustomEditor m_refEditor;
        /// <summary>
        /// Public Editor property
        /// </summary>
        public ICustomEditor Editor
        {
            get { return m_refEditor; }
            set
            {
                var refOldValue = m_refEditor;
                // Reassigning the same editor instance is ignored, which also keeps it from being
                // disposed while still in use.
                if (m_refEditor != value)
                {
                    m_refEditor = value;
                    HandleEditorChanged(refOldValue, m_refEditor);
                    NotifyPropertyChanged("Editor");
                    RaiseEditorChanged(refOldValue, m_refEditor);
                }
            }
        }
        /// <summary>
        /// Declares an event to be fired when Editor notification occurs
        /// </summary>
        public event IFWPropertyChangedEventHandler<ICustomEditor> EditorChanged;
        /// <summary>
        /// Method responsible for raising Editor event.
        /// </summary>
        protected void RaiseEditorChanged(ICustomEditor refOldValue, ICustomEditor refNewValue)
        {
            if (EditorChanged != null)
            {
                EditorChanged(this, new IFWPropertyChangedEventArgs<ICustomEditor>(refOldValue, refNewValue));
            }
        }


        #endregion
        /// <summary>
        /// Passing null leaves Editor null and raises no events, since the field already starts as
        /// null.
        /// </summary>
        public EditorTreeColumnVM(ICustomEditor refEditor)
        {
            Editor = refEditor;
        }

        /// <summary>
        /// Called when Editor changes.
        /// </summary>
        protected virtual void HandleEditorChanged(ICustomEditor refOldValue, ICustomEditor refNewValue)
        {
            // The old editor is disposed before listeners are notified, so EditorChanged
            // subscribers receive an already-disposed old value.
            if (refOldValue != null && refOldValue is IDisposable)
            {
                (refOldValue as IDisposable).Dispose();
            }
        }

        public override void Dispose()
        {
            // Setting Editor to null routes disposal of the current editor through
            // HandleEditorChanged and notifies listeners before the base class cleans up.
            Editor = null;
            base.Dispose();
        }
    }
}
