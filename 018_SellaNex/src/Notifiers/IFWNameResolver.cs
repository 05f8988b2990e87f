using System;
using System.Windows;

namespace SellaNex.Notifiers
{
    /// <summary>
    /// Carries the object resolved for a name before and after a change.
    /// </summary>
    public class IFWNameResolvedEventArgs : EventArgs
    {
        public IFWNameResolvedEventArgs(object refOldObject, object refNewObject)
        {
            OldObject = refOldObject;
            NewObject = refNewObject;
        }

        public object OldObject { get; private set; }

        public object NewObject { get; private set; }
    }

    /// <summary>
    /// Finds the element that a name stands for in the name scope of a reference element, and
    /// tells when it changes. An empty name stands for the reference element itself. While the
    /// reference element is not loaded, the lookup waits for its Loaded event.
    /// </summary>
    public class IFWNameResolver
    {
        private string m_strName;
        private FrameworkElement m_refNameScopeReferenceElement;
        private object m_refObject;

        public event EventHandler<IFWNameResolvedEventArgs> ResolvedElementChanged;

        public string Name
        {
            get { return m_strName; }
            set
            {
                m_strName = value;
                UpdateObjectFromName();
            }
        }

        public FrameworkElement NameScopeReferenceElement
        {
            get { return m_refNameScopeReferenceElement; }
            set
            {
                if (m_refNameScopeReferenceElement != null)
                    m_refNameScopeReferenceElement.Loaded -= OnNameScopeReferenceElementLoaded;
                m_refNameScopeReferenceElement = value;
                UpdateObjectFromName();
            }
        }

        /// <summary>
        /// The element currently resolved, null when none is found.
        /// </summary>
        public object Object
        {
            get { return m_refObject; }
        }

        private void UpdateObjectFromName()
        {
            object refNewObject = null;
            FrameworkElement refReference = m_refNameScopeReferenceElement;
            if (refReference != null)
            {
                if (string.IsNullOrEmpty(m_strName))
                {
                    refNewObject = refReference;
                }
                else if (!refReference.IsLoaded)
                {
                    refReference.Loaded -= OnNameScopeReferenceElementLoaded;
                    refReference.Loaded += OnNameScopeReferenceElementLoaded;
                    return;
                }
                else
                {
                    refNewObject = refReference.FindName(m_strName);
                    // Inside a template the name belongs to the templated parent's scope.
                    if (refNewObject == null && refReference.TemplatedParent is FrameworkElement)
                        refNewObject = ((FrameworkElement)refReference.TemplatedParent).FindName(m_strName);
                }
            }

            if (!ReferenceEquals(refNewObject, m_refObject))
            {
                object refOldObject = m_refObject;
                m_refObject = refNewObject;
                EventHandler<IFWNameResolvedEventArgs> refHandler = ResolvedElementChanged;
                if (refHandler != null)
                    refHandler(this, new IFWNameResolvedEventArgs(refOldObject, refNewObject));
            }
        }

        private void OnNameScopeReferenceElementLoaded(object sender, RoutedEventArgs e)
        {
            ((FrameworkElement)sender).Loaded -= OnNameScopeReferenceElementLoaded;
            UpdateObjectFromName();
        }
    }
}
