using System;
using System.Linq;
using System.Windows.Controls;
using System.IO;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.ExternalAssets.Export;
using SellaNex.ServicesLocator;
using SellaNex.Assets.DomainComponents;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Assets.Features.Contracts;
using SellaNex.Assets.Medias.Contracts;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.Assets.Medias.DomainComponents.Events;
using SellaNex.Common;
using SellaNex.Assets.Controls;
using SellaNex.Assets.States;
using System.IO.Compression;
using SellaNex.Assets.Medias.Common;
using SellaNex.Extensions;


namespace SellaNex.Assets.Medias.DomainComponents
{
    /// <summary>
    /// IFWAudioDC' LogicClass, a ViewModel describing default audio component.
    /// </summary>
    [IFWDomainComponentDefinition(Name = "Audio", DefaultContractType = typeof(IIFWAudioContract))]
    [IFWComposer(IsBrowsable = true, DisplayedName = "Audio")]
    public class IFWAudioDCVM : IFWMediaVM, IIFWAudioContract
    {
        #region CONSTRUCTEURS

        public IFWAudioDCVM()
            : base()
        {
            // Audio components start with export turned off. Any caller that needs export has to
            // turn it on explicitly after construction.
            this.AllowExport = false;
        }

        /// <summary>
        /// Initialize the object with the given audio attributes
        /// </summary>
        /// <param name="timDuration">Duration of the audio's source</param>
        public void InitializeAudioAttributes(TimeSpan timDuration)
        {
            // This goes through the Duration setter, so CanSeek is recomputed here as well.
            // Passing TimeSpan.Zero, or a negative span, leaves the media unseekable.
            this.Duration = timDuration;
        }

        #endregion
        #region PROPERTIES
        /* Those properties are the data that the user can change */
        /* if the property corresponding to the data cannot be changed by the user, no TreeEvent is created on its changes   */
        /* Creation of the property, the backing field and the proper events and ViewModel Calls */
        #region DURATION
        /// <summary>
        /// Property that retrieve the duration
        /// </summary>                
        public TimeSpan Duration
        {
            get
            {
                return this.m_refDuration;
            }
            protected set
            {
                TimeSpan refOldValue = this.m_refDuration;
                if (this.m_refDuration != value)
                {
                    //Change Value
                    this.m_refDuration = value;
                    // Seekability depends only on a positive duration. CanSeek changes, and raises
                    // its own notifications, before Duration's notifications fire. A listener on
                    // CanSeekChanged will therefore see the new Duration value already in place.
                    this.CanSeek = (value > TimeSpan.Zero);

                    //Notify other things
                    this.NotifyPropertyChanged("Duration");
                    // Nothing is raised when the new value equals the old one, because of the
                    // equality guard above.
                    this.RaiseDurationChanged(refOldValue, this.m_refDuration);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<TimeSpan> DurationChanged;
        protected void RaiseDurationChanged(TimeSpan refOldValue, TimeSpan refNewValue)
        {
            if (this.DurationChanged != null)
            {
                this.DurationChanged(this, new IFWPropertyChangedEventArgs<TimeSpan>(refOldValue, refNewValue));
            }
        }
        #endregion


        /* Those Properties are internals props that the user cannot change. */
        /* it describes one particular state of the audio object. */
        /* Creation of the property, backing field and proper events and calls to viewmodel */

        #region THUMB POSITION


        /// <summary>
        /// Position of the thumb
        /// </summary>                
        public TimeSpan ThumbPosition
        {
            get
            {
                return this.m_refThumbPosition;
            }
            set
            {
                TimeSpan refOldValue = this.m_refThumbPosition;
                if (this.m_refThumbPosition != value)
                {
                    this.m_refThumbPosition = value;
                    // The subclass hook runs before any notification. This way an override can
                    // react before bindings and listeners observe the new position.
                    this.HandleThumbPositionChanged(refOldValue, this.m_refThumbPosition);
                    this.NotifyPropertyChanged("ThumbPosition");
                    this.RaiseThumbPositionChanged(refOldValue, this.m_refThumbPosition);

                }

            }
        }
        public event IFWPropertyChangedEventHandler<TimeSpan> ThumbPositionChanged;
        protected void RaiseThumbPositionChanged(TimeSpan refOldValue, TimeSpan refNewValue)
        {
            if (this.ThumbPositionChanged != null)
            {
                this.ThumbPositionChanged(this, new IFWPropertyChangedEventArgs<TimeSpan>(refOldValue, refNewValue));
            }
        }

        protected virtual void HandleThumbPositionChanged(TimeSpan refOldValue, TimeSpan refNewValue)
        {

        }

        #endregion
        #region CAN SEEK
        /// <summary>
        /// Indicates if the player can seek or not
        /// </summary>                
        public bool CanSeek
        {
            get
            {
                return this.m_refCanSeek;
            }
            protected set
            {
                bool refOldValue = this.m_refCanSeek;
                if (this.m_refCanSeek != value)
                {
                    this.m_refCanSeek = value;
                    this.NotifyPropertyChanged("CanSeek");
                    this.RaiseCanSeekChanged(refOldValue, this.m_refCanSeek);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<bool> CanSeekChanged;
        protected void RaiseCanSeekChanged(bool refOldValue, bool refNewValue)
        {
            if (this.CanSeekChanged != null)
            {
                this.CanSeekChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// The CanSeek setter never calls this hook. Overriding it has no effect unless a caller
        /// invokes it directly.
        /// </summary>
        protected virtual void HandleCanSeekPositionChanged(bool refOldValue, bool refNewValue)
        {

        }

        #endregion
        #region Title

        public string Title
        {
            get
            {
                return this.m_refTitle;
            }
            set
            {
                string refOldValue = this.m_refTitle;

                // Unlike the other setters, this one has no equality guard. Whether setting the
                // same value is accepted or refused is left entirely to ValidateTitleChange.
                if (this.ValidateTitleChange(refOldValue, value))
                {
                    this.m_refTitle = value;
                    this.HandleTitleChanged(refOldValue, this.m_refTitle);
                    this.NotifyPropertyChanged("Title");
                    this.RaiseTitleChanged(refOldValue, this.m_refTitle);
                }
            }
        }

        /// <summary>
        /// This defaults to true, so any ordinary set is treated as coming from the user. Only
        /// HandleSourceChanged clears it, and only around its own automatic update.
        /// </summary>
        private bool m_bTitleUpdatedByUser = true;


        protected virtual void HandleTitleChanged(string refOldValue, string refNewValue)
        {

        }
        /// <summary>
        /// Automatic updates (flag false) may replace the default title only until a user-driven
        /// set has happened, and only when the value actually differs. After the first user-driven
        /// set, automatic updates are always refused. A user-driven set is always accepted, and the
        /// first one latches m_bUserHasSetTitle permanently.
        /// </summary>
        protected virtual bool ValidateTitleChange(string refOldValue, string refRequestedValue)
        {
            /*
             * If the user has not set a title before, 
             *      if the title has been updated by user : 
             *          We allow it
             *      else
             *          We allow it if the requested value is different from 
             *            the current value
             * else
             *      if the title has been updated by the user :
             *          We allow it
             *      else
             *          We refuse it
             */ 
            if (!this.m_bUserHasSetTitle)
            {
                if (this.m_bTitleUpdatedByUser)
                {
                    this.m_bUserHasSetTitle = true;
                    return true;
                }
                else
                {
                    return refOldValue != refRequestedValue;
                }
            }
            else
            {
                if (this.m_bTitleUpdatedByUser)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public event IFWPropertyChangedEventHandler<string> TitleChanged;
        protected void RaiseTitleChanged(string refOldValue, string refNewValue)
        {
            if (this.TitleChanged != null)
            {
                this.TitleChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        #endregion
        #region Icon
        public SellaNex.Common.IFWIcon Icon
        {
            get { return IFWMediaIcons.Audio; }
        }

        #endregion
        #region IS STREAM
        /// <summary>
        /// Indicates if the media is a stream 
        /// </summary>
        public bool IsStream
        {
            get
            {
                // This guard also prevents reading Scheme from a relative or invalid Uri.
                if (this.Source == null || !this.IsSourceUriValid()) {return false;}

                // The match is a prefix match, so "https" counts as a stream because it starts
                // with "http". An https source is therefore both IsStream and
                // IsProtocolUnsupported.
                return (this.Source.Scheme.StartsWith("mms")
                    || this.Source.Scheme.StartsWith("rtsp")
                    || this.Source.Scheme.StartsWith("rtp")
                    || this.Source.Scheme.StartsWith("udp")
                    || this.Source.Scheme.StartsWith("http")
                    || this.Source.Scheme.StartsWith("tcp"));
            }
        }

        public bool IsProtocolUnsupported
        {
            get
            {
                if (this.Source == null || !this.IsSourceUriValid()) { return false; }
                // This is an exact, case-sensitive match, unlike the prefix tests in IsStream.
                return (this.Source.Scheme.Equals("https"));
            }
        }
        #endregion
        #endregion

        #region EVENTS 
        /// <summary> 
        /// AnnotationChanged event 
        /// </summary> 
        public event IFWTreeEventHandler AnnotationsChanged 
        { 
            add { AddTreeEventHandler(AnnotationsChangedTreeEvent, value); } 
            remove { RemoveTreeEventHandler(AnnotationsChangedTreeEvent, value); } 
        } 
        public static IFWTreeEvent AnnotationsChangedTreeEvent = new IFWTreeEvent("AnnotationsChanged", IFWRoutingMode.Cascading); 

        public void RaiseAnnotationsChanged() 
        { 
            RaiseEvent(new IFWTreeEventArgs(AnnotationsChangedTreeEvent, this)); 
        } 

        /// <summary> 
        /// AllowAnnotationChanged event 
        /// </summary> 
        public event IFWTreeEventHandler AllowAnnotationsChanged 
        { 
            add { AddTreeEventHandler(AllowAnnotationsChangedTreeEvent, value); } 
            remove { RemoveTreeEventHandler(AllowAnnotationsChangedTreeEvent, value); } 
        } 
        public static IFWTreeEvent AllowAnnotationsChangedTreeEvent = new IFWTreeEvent("AllowAnnotationsChanged", IFWRoutingMode.Cascading); 

        public void RaiseAllowAnnotationsChanged() 
        { 
            RaiseEvent(new IFWTreeEventArgs(AllowAnnotationsChangedTreeEvent, this)); 
        }
        #endregion

        #region METHODS

        /// <summary>
        /// Retrieve filename without extension
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Retrieve the default file name without extension")]
        public string GetTitle()
        {
            if (this.Source != null)
            {
                try
                {
                    // GetFileNameWithoutExtension can throw on characters that are invalid in a
                    // path. Any such failure falls back to an empty title instead of propagating.
                    // For example, "C:\music\song.mp3" gives "song".
                    return Path.GetFileNameWithoutExtension(this.Source.OriginalString);
                }
                catch(Exception)
                {
                    return "";
                }                
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Change le contenu.
        /// </summary>
        /// <param name='refContent'>
        /// URI
        /// </param>
        [IFWComposerAnimatedAction(ImpactedProperties = new[] { "Source" })]
        [IFWComposer(Category = "Audio", Description = "Replace current audio content with new content located at a specified URI.", DisplayedName = "Change content", IsBrowsable = true, SubCategory = "Content", Family = " ")]
        [IFWViewModelInterfaceMethod(Description = "Change content.")]
        public override void ChangeContent([IFWViewModelInterfaceMethodArgument(Description = "URI")]
        [IFWComposer(DisplayedName = "URI")] Uri refContent)
        {
            base.ChangeContent(refContent);
        }

        #endregion

        #region IMPLEMENTATION

        protected override void HandleSourceChanged(Uri refOldValue, Uri refNewValue)
        {
            base.HandleSourceChanged(refOldValue, refNewValue);
            // The flag is cleared so that ValidateTitleChange treats this as an automatic update.
            // An automatic update cannot overwrite a title the user has already set. The flag must
            // be restored to true afterwards, or later user sets would be treated as automatic.
            this.m_bTitleUpdatedByUser = false;
            this.Title = this.GetTitle();
            this.m_bTitleUpdatedByUser = true;

            // A new source always resets the thumbnail to the generic audio icon.
            this.CreateThumb();
        }

        /// <summary>
        /// Retrieve the desired state depending of the informations contained in the instance.
        /// </summary>
        /// <returns>The desired state</returns>
        protected override IFWAbstractStateVM ComputeDesiredState()
        {
                IFWAbstractStateVM res = base.ComputeDesiredState();

                if (res is IFWNominalStateVM)
                {
                    // Operator precedence groups this as (!IsStream && size unknown) ||
                    // IsProtocolUnsupported. So a non-stream source of unknown size becomes an
                    // error, and so does any https source, whatever its size.
                    if (!IsStream && (long)this.FileSize == IFWFileSize.UNKNOWN_SIZE || IsProtocolUnsupported)
                    {
                        // Source is non-null whenever this branch is reached by way of
                        // IsProtocolUnsupported. Through the first operand, however, Source may be
                        // null, and then this line would throw.
                        res = new IFWErrorStateVM("Unsupported stream : '" + this.Source.OriginalString);
                    }
                }
                return res;
        } 

        #endregion

        protected Stream m_refStream;

        #region PROPERTIES
        /* Those properties are the data that the user can change */
        /* if the property corresponding to the data cannot be changed by the user, no TreeEvent is created on its changes   */
        /* Creation of the property, the backing field and the proper events and ViewModel Calls */
        #region DURATION
        /// <summary>
        /// Duration of the audio's source
        /// </summary>        
        protected TimeSpan m_refDuration = TimeSpan.Zero;
        #endregion


        /* Those Properties are internals props that the user cannot change. */
        /* it describes one particular state of the audio object. */
        /* Creation of the property, backing field and proper events and calls to viewmodel */

        #region THUMB POSITION
        /// <summary>
        /// Position of the thumb
        /// </summary>        
        protected TimeSpan m_refThumbPosition = TimeSpan.FromSeconds(5);
        #endregion
        #region CAN SEEK

        /// <summary>
        /// The ability of the player to seek
        /// </summary>        
        protected bool m_refCanSeek = false;
        #endregion
        #region TITLE

        /// <summary>
        /// The title of the audio media
        /// </summary>        
        protected string m_refTitle = "FileName";
        #endregion
        #endregion

        private bool m_bUserHasSetTitle;

        #region Thumb

        //Constants
        protected static string s_strTHUMB_SUFFIX = "_thumb";
        /// <summary>
        /// These 250-pixel values are reported in the thumbnail event. They are separate from
        /// ThumbnailWidth and ThumbnailHeight, which default to 100.
        /// </summary>
        protected int s_nTHUMBNAIL_WIDTH = 250;
        protected int s_nTHUMBNAIL_HEIGHT = 250;

        protected Uri m_refThumbnail;
        protected int m_refThumbnailWidth = 100;
        protected int m_refThumbnailHeight = 100;
        protected bool m_refIsThumbnailCreated = false;
        protected bool m_refIsThumbnailCreating = false;

        public Uri Thumbnail
        {
            get
            {
                // The icon is created lazily on first read. While IsThumbnailCreating is true,
                // this getter returns null instead of starting another creation.
                if (this.m_refThumbnail == null && !this.IsThumbnailCreating)
                {
                    this.CreateThumb();
                }
                return this.m_refThumbnail;
            }
        }

        public bool IsThumbnailCreated
        {
            get
            {
                return this.m_refIsThumbnailCreated;
            }
            set
            {
                if (this.m_refIsThumbnailCreated != value)
                {
                    this.m_refIsThumbnailCreated = value;
                    this.NotifyPropertyChanged("IsThumbnailCreated");
                    // Thumbnail is notified as well, because its getter depends on the creation
                    // state.
                    this.NotifyPropertyChanged("Thumbnail");
                }
            }
        }

        public bool IsThumbnailCreating
        {
            get
            {
                return this.m_refIsThumbnailCreating;
            }
            set
            {
                if (this.m_refIsThumbnailCreating != value)
                {
                    this.m_refIsThumbnailCreating = value;
                    this.NotifyPropertyChanged("IsThumbnailCreating");
                }
            }
        }
        public int ThumbnailWidth
        {
            get
            {
                return this.m_refThumbnailWidth;
            }
            set
            {
                if (this.m_refThumbnailWidth != value)
                {
                    this.m_refThumbnailWidth = value;
                    this.NotifyPropertyChanged("ThumbnailWidth");
                }
            }
        }
        public int ThumbnailHeight
        {
            get
            {
                return this.m_refThumbnailHeight;
            }
            set
            {
                if (this.m_refThumbnailHeight != value)
                {
                    this.m_refThumbnailHeight = value;
                    this.NotifyPropertyChanged("ThumbnailHeight");
                }
            }
        }

        //Event
        public event EventHandler<IFWThumbnailGenerationInfos> ThumbnailCreated;
        protected void RaiseThumbnailCreated(IFWThumbnailGenerationInfos refArgument)
        {
            // Thumbnail is notified even when no handler is attached to ThumbnailCreated.
            NotifyPropertyChanged("Thumbnail");
            if (this.ThumbnailCreated != null)
            {
                this.ThumbnailCreated(this, refArgument);
            }
        }

        public event EventHandler<IFWThumbnailGenerationInfos> ThumbnailFailed;
        protected void RaiseThumbnailFailed(IFWThumbnailGenerationInfos refArgument)
        {
            if (this.ThumbnailFailed != null)
            {
                this.ThumbnailFailed(this, refArgument);
            }
        }

        public event EventHandler ThumbnailInvalidated;
        protected void RaiseThumbnailInvalidated()
        {
            if (this.ThumbnailInvalidated != null)
            {
                this.ThumbnailInvalidated(this, null);
            }
        }

        public void CreateThumb()
        {
            // No file is read at all. The thumbnail is always the large generic audio icon, so
            // creation completes synchronously, and the creating flag is simply cleared.
            this.m_refThumbnail = IFWMediaIcons.Audio.Large;
            this.IsThumbnailCreated = true;
            this.IsThumbnailCreating = false;
            this.RaiseThumbnailCreated(new IFWThumbnailGenerationInfos()
            {
                ThumbnailSource = this.Source,
                Target = this.m_refThumbnail,
                ThumbnailHeight = s_nTHUMBNAIL_HEIGHT,
                ThumbnailWidth = s_nTHUMBNAIL_WIDTH
            });
        }        
            #endregion
    }
}
