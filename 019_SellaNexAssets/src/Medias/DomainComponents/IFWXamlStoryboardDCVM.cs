/*
 * Holds an XAML storyboard media item: its XAML and storyboard source text, its duration and
 * native size, and a title. Each setter compares before assigning, notifies property change, then
 * raises either a typed old/new event or a cascading tree event. When the media source changes,
 * HandleSourceChanged sets Title from the file name, and ValidateTitleChange uses two flags to
 * decide whether that automatic value may replace the current one. Duration, width and height have
 * protected setters and are filled together by InitializeXamlStoryboardAttributes.
 */
using System;
using System.IO;
using System.Windows;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Assets.DomainComponents;
using SellaNex.Attributes;
using SellaNex.ServicesLocator;
using SellaNex.Helpers;
using SellaNex.Assets.Medias.Common;
using SellaNex.Common;
using SellaNex.Assets.Medias.Contracts;
using SellaNex.Assets.Attributes;
using System.Windows.Controls;
using SellaNex.Helpers.MediaInfos;
using SellaNex.Assets.Features.Contracts;
using System.Windows.Threading;
using SellaNex.IO;

namespace SellaNex.Assets.Medias.DomainComponents
{
    /// <summary>
    /// Domain Component for IFWXamlStoryboardDC
    /// </summary>
    [IFWComposer(DisplayedName = "XamlStoryboard", IsBrowsable = false)]
    [IFWDomainComponentDefinition(Name = "XamlStoryboard", DefaultContractType = typeof(IIFWXamlStoryboardContract))]
    public class IFWXamlStoryboardDCVM : IFWMediaVM, IIFWXamlStoryboardContract
    {
        #region Variables

        protected Stream m_refStream = null;
        /// <summary>
        /// Becomes true on the first Title assignment made while m_bTitleUpdatedByUser is true;
        /// from then on, titles derived from the source are refused.
        /// </summary>
        private bool m_bUserHasSetTitle = false;
        protected string m_refSourceXaml = null;
        protected string m_refSourceStoryboard = null;
        /// <summary>
        /// Duration and native size start at zero until InitializeXamlStoryboardAttributes supplies
        /// real values.
        /// </summary>
        protected TimeSpan m_refDuration = TimeSpan.Zero;
        protected int m_refXamlStoryboardWidth = 0;
        protected int m_refXamlStoryboardHeight = 0;

        #endregion

        #region Properties

        #region SourceXaml

        /// <summary>
        /// Handlers are not kept in a delegate field; they are registered under the static tree
        /// event key, so RaiseEvent can route them in cascading mode.
        /// </summary>
        [IFWViewModelInterfaceEvent]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Cascading)]
        public event IFWTreeEventHandler SourceXamlChanged
        {
            add { AddTreeEventHandler(SourceXamlChangedTreeEvent, value); }
            remove { RemoveTreeEventHandler(SourceXamlChangedTreeEvent, value); }
        }
        /// <summary>
        /// Static, so one key is shared by every instance; add, remove and raise must all use this
        /// same object.
        /// </summary>
        public static IFWTreeEvent SourceXamlChangedTreeEvent = new IFWTreeEvent("SourceXamlChanged", IFWRoutingMode.Cascading);
        protected void RaiseSourceXamlChanged()
        {
            RaiseEvent(new IFWTreeEventArgs(SourceXamlChangedTreeEvent, this));
        }

        public string SourceXaml
        {
            get { return m_refSourceXaml; }
            set
            {
                // Strings compare by value, so assigning equal text, or null over null, raises
                // nothing.
                if (m_refSourceXaml != value)
                {
                    m_refSourceXaml = value;
                    NotifyPropertyChanged("SourceXaml");
                    // Listeners of the property notification run before handlers of the routed
                    // tree event.
                    RaiseSourceXamlChanged();
                }
            }
        }
        #endregion

        #region SourceStoryboard

        [IFWViewModelInterfaceEvent]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Cascading)]
        public event IFWTreeEventHandler SourceStoryboardChanged
        {
            add { AddTreeEventHandler(SourceStoryboardChangedTreeEvent, value); }
            remove { RemoveTreeEventHandler(SourceStoryboardChangedTreeEvent, value); }
        }
        /// <summary>
        /// Key shared by all instances for registering and raising SourceStoryboardChanged.
        /// </summary>
        public static IFWTreeEvent SourceStoryboardChangedTreeEvent = new IFWTreeEvent("SourceStoryboardChanged", IFWRoutingMode.Cascading);
        protected void RaiseSourceStoryboardChanged()
        {
            RaiseEvent(new IFWTreeEventArgs(SourceStoryboardChangedTreeEvent, this));
        }

        public string SourceStoryboard
        {
            get { return m_refSourceStoryboard; }
            set
            {
                if (m_refSourceStoryboard != value)
                {
                    m_refSourceStoryboard = value;
                    NotifyPropertyChanged("SourceStoryboard");
                    RaiseSourceStoryboardChanged();
                }
            }
        }
        #endregion

        #region Duration

        /// <summary>
        /// Typed event carrying the old and new duration, unlike the routed tree events used for
        /// the source texts.
        /// </summary>
        public event IFWPropertyChangedEventHandler<TimeSpan> DurationChanged;
        protected void RaiseDurationChanged(TimeSpan refOldValue, TimeSpan refNewValue)
        {
            if (DurationChanged != null)
            {
                DurationChanged(this, new IFWPropertyChangedEventArgs<TimeSpan>(refOldValue, refNewValue));
            }
        }

        public TimeSpan Duration
        {
            get { return m_refDuration; }
            protected set
            {
                // The old value is captured before assignment so the event can carry both values.
                TimeSpan refOldValue = m_refDuration;

                if (m_refDuration != value)
                {
                    m_refDuration = value;
                    NotifyPropertyChanged("Duration");
                    RaiseDurationChanged(refOldValue, m_refDuration);
                }
            }
        }

        /// <summary>
        /// Each setter raises only on a real change. For example, calling with 00:00:05, 1920 and
        /// 1080 on a new instance raises three notifications and three typed events; repeating the
        /// same call raises nothing.
        /// </summary>
        public void InitializeXamlStoryboardAttributes(TimeSpan timDuration, int nNativeWidth, int nNativeHeight)
        {
            this.Duration = timDuration;
            this.XamlStoryboardWidth = nNativeWidth;
            this.XamlStoryboardHeight = nNativeHeight;
        }

        #endregion

        #region XamlStoryboardWidth

        public event IFWPropertyChangedEventHandler<int> XamlStoryboardWidthChanged;
        protected void RaiseXamlStoryboardWidthChanged(int refOldValue, int refNewValue)
        {
            if (XamlStoryboardWidthChanged != null)
            {
                XamlStoryboardWidthChanged(this, new IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Sets and gets the XamlStoryboardWidth property.
        /// </summary>
        public int XamlStoryboardWidth
        {
            get { return m_refXamlStoryboardWidth; }
            protected set
            {
                // Kept so the width event reports the value it replaced.
                int refOldValue = m_refXamlStoryboardWidth;

                if (m_refXamlStoryboardWidth != value)
                {
                    m_refXamlStoryboardWidth = value;
                    NotifyPropertyChanged("XamlStoryboardWidth");
                    RaiseXamlStoryboardWidthChanged(refOldValue, m_refXamlStoryboardWidth);
                }
            }
        }

        #endregion

        #region XamlStoryboardHeight

        public event IFWPropertyChangedEventHandler<int> XamlStoryboardHeightChanged;
        protected void RaiseXamlStoryboardHeightChanged(int refOldValue, int refNewValue)
        {
            if (XamlStoryboardHeightChanged != null)
            {
                XamlStoryboardHeightChanged(this, new IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Sets and gets the XamlStoryboardHeight property.
        /// </summary>
        public int XamlStoryboardHeight
        {
            get { return m_refXamlStoryboardHeight; }
            protected set
            {
                int refOldValue = m_refXamlStoryboardHeight;

                if (m_refXamlStoryboardHeight != value)
                {
                    m_refXamlStoryboardHeight = value;
                    NotifyPropertyChanged("XamlStoryboardHeight");
                    RaiseXamlStoryboardHeightChanged(refOldValue, m_refXamlStoryboardHeight);
                }
            }
        }

        #endregion

        # region Title

        /// <summary>
        /// Stays true except inside HandleSourceChanged, where it is cleared so the Title
        /// assignment there counts as automatic.
        /// </summary>
        private bool m_bTitleUpdatedByUser = true;

        public event IFWPropertyChangedEventHandler<string> TitleChanged;

        protected void RaiseTitleChanged(string refOldValue, string refNewValue)
        {
            if (TitleChanged != null)
            {
                TitleChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Initial text shown until the first accepted Title assignment.
        /// </summary>
        protected string m_refTitle = "FileName";
        /// <summary>
        /// Sets and gets the Title. 
        /// Changes property's value only if the change is validated.
        /// </summary>
        public string Title
        {
            get
            {
                return m_refTitle;
            }
            set
            {
                string refOldValue = m_refTitle;

                // A rejected change leaves the title untouched and raises no notification or
                // event.
                if (ValidateTitleChange(refOldValue, value))
                {
                    m_refTitle = value;
                    // The override hook runs before the property notification and the typed event,
                    // so subclasses react before outside listeners.
                    HandleTitleChanged(refOldValue, m_refTitle);
                    NotifyPropertyChanged("Title");
                    RaiseTitleChanged(refOldValue, m_refTitle);
                }
            }
        }

        /// <summary>
        /// Handle IFWModel's property Title change
        /// </summary>
        /// <param name="refOldValue">Value before the change</param>
        /// <param name="refNewValue">Actual value</param>
        protected virtual void HandleTitleChanged(string refOldValue, string refNewValue)
        {
        }

        /// <summary>
        /// Check if Title string is valid to modify the value. If it's the first file load, allow the title to be updated automaticly.
        /// </summary>
        /// <param name="refOldValue">Title's old value</param>
        /// <param name="refRequestedValue">Title's requested value</param>
        /// <returns>True if the Title may be changed
        /// else false</returns>
        protected virtual bool ValidateTitleChange(string refOldValue, string refRequestedValue)
        {
            // While no user title is recorded, a user assignment is always accepted and recorded,
            // but an automatic one only when the text differs.
            if (!m_bUserHasSetTitle)
            {
                if (m_bTitleUpdatedByUser)
                {
                    // After this, automatic titles are refused. For example, a user sets "Clip A";
                    // a later source change to outro.xaml computes "outro" and is rejected.
                    m_bUserHasSetTitle = true;
                    return true;
                }
                // Example: the initial "FileName" followed by a source ending in intro.xaml gives
                // "intro", which differs, so it is accepted.
                if (refOldValue != refRequestedValue)
                {
                    return true;
                }
                return false;
            }
            // Once a user title exists, user assignments pass even when the value is unchanged, so
            // notifications fire again.
            if (m_bTitleUpdatedByUser)
            { 
                return true; 
            }

            return false;
        }

        /// <summary>
        /// Retrieve the default file name without extension
        /// </summary> 
        [IFWViewModelInterfaceMethod(Description = "Retrieve the default file name without extension")]
        public string GetTitle()
        {
            // Without a source there is no file name, so the title text is empty.
            if (this.Source != null)
            {
                try
                {
                    // Takes the last path segment of the URI text and drops its extension;
                    // C:\media\intro.xaml gives "intro".
                    return Path.GetFileNameWithoutExtension(this.Source.OriginalString);
                }
                catch (Exception)
                {
                    // If the path text cannot be parsed, an empty title is returned instead of the
                    // exception.
                    return "";
                }
            }
            else
                return "";
        }
        #endregion

        #endregion

        /// <summary>
        /// The base constructor runs implicitly; export is then switched off for this media type.
        /// </summary>
        public IFWXamlStoryboardDCVM()
        {
            base.AllowExport = false;
        }

        /// <summary>
        /// Overloaded method. This method is called when the file source is modified.
        /// Inherits from IIFWMediaContract
        /// </summary>
        /// <param name="refOldValue">Old Fully qualified path and file name of the XAML File Item.</param>
        /// <param name="refNewValue">New Fully qualified path and file name of the XAML File Item.</param>
        protected override void HandleSourceChanged(Uri refOldValue, Uri refNewValue)
        {
            // The base handling runs first; GetTitle then reads this.Source to build the automatic
            // title.
            base.HandleSourceChanged(refOldValue, refNewValue);
            // Clearing the flag makes ValidateTitleChange treat the next assignment as automatic;
            // setting it back afterwards makes later assignments count as user changes.
            m_bTitleUpdatedByUser = false;
            Title = GetTitle();
            m_bTitleUpdatedByUser = true;
        }

        #region IIFWIconContract Members

        /// <summary>
        /// Every instance returns the shared default media icon; there is no per-item icon.
        /// </summary>
        public IFWIcon Icon
        {
            get { return IFWMediaIcons.Default; }
        }

        #endregion

        #region Unit Test

        #region Annotations

        /// <summary>
        /// Registered through the tree event key like the other routed events, so handlers receive
        /// cascading routing.
        /// </summary>
        public event IFWTreeEventHandler AnnotationsChanged
        {
            add { AddTreeEventHandler(AnnotationsChangedTreeEvent, value); }
            remove { RemoveTreeEventHandler(AnnotationsChangedTreeEvent, value); }
        }
        public static IFWTreeEvent AnnotationsChangedTreeEvent = new IFWTreeEvent("AnnotationsChanged", IFWRoutingMode.Cascading);
        /// <summary>
        /// Public, so callers outside the class can raise the routed event; no property change
        /// triggers it here.
        /// </summary>
        public void RaiseAnnotationsChanged()
        {
            RaiseEvent(new IFWTreeEventArgs(AnnotationsChangedTreeEvent, this));
        }

        #endregion

        #region Allow Annotations

        public event IFWTreeEventHandler AllowAnnotationsChanged
        {
            add { AddTreeEventHandler(AllowAnnotationsChangedTreeEvent, value); }
            remove { RemoveTreeEventHandler(AllowAnnotationsChangedTreeEvent, value); }
        }
        /// <summary>
        /// Key shared by all instances for the AllowAnnotationsChanged routed event.
        /// </summary>
        public static IFWTreeEvent AllowAnnotationsChangedTreeEvent = new IFWTreeEvent("AllowAnnotationsChanged", IFWRoutingMode.Cascading);
        public void RaiseAllowAnnotationsChanged()
        {
            // Raised with this instance as the source of the cascading tree event.
            RaiseEvent(new IFWTreeEventArgs(AllowAnnotationsChangedTreeEvent, this));
        }

        #endregion
        #endregion
    }
}
