/*
 * Holds the view-model state of one video item: its duration, native size, seek ability, title,
 * thumbnail and continuous-playback request. Each of these is exposed as a property that calls
 * NotifyPropertyChanged and raises its own typed change event. A source change drives most of the
 * flow: HandleSourceChanged settles the continuous-play flag, proposes a title from the file name
 * and invalidates the thumbnail. When the file becomes existing, a video-info request is made
 * whose callback fills Duration, VideoWidth and VideoHeight. Thumbnails are created lazily from
 * the Thumbnail getter through CreateThumb, whose frame-grab callback raises ThumbnailCreated or
 * ThumbnailFailed, while ComputeDesiredState maps stream and https sources onto nominal or error
 * states over the base result.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

using SellaNex.Common;
using SellaNex.Interfaces;
using SellaNex.ServicesLocator;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.Helpers;
using SellaNex.Helpers.Video;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.Helpers.MediaInfos;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using System.Windows.Media.Effects;

using SellaNex.Attributes;
using SellaNex.Assets.DomainComponents;
using SellaNex.Assets.States;
using SellaNex.Assets.Features.Contracts;

using ISellaNexIAssetsDomainComponents = global::SellaNex.Assets.DomainComponents;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Medias.Common;
using SellaNex.Assets.Contracts;
using SellaNex.Assets.Medias.Contracts;

namespace SellaNex.Assets.Medias.DomainComponents
{
  /// <summary>
  /// Video domain component view model; it extends the shared media view model with video metadata
  /// and thumbnail handling, and implements the video contract that the definition attribute names
  /// as its default contract.
  /// </summary>
  [SellaNex.Assets.Attributes.IFWDomainComponentDefinitionAttribute(Name = "Video", DefaultContractType = typeof(SellaNex.Assets.Medias.Contracts.IIFWVideoContract))]
  [SellaNex.Attributes.IFWComposerAttribute(DisplayedName = "Video", IsBrowsable = true)]
  public class IFWVideoDCVM : ISellaNexIAssetsDomainComponents.IFWMediaVM, IIFWVideoContract
  {
    protected TimeSpan m_refDuration = TimeSpan.Zero;
    /// <summary>
    /// Time offset of the frame grabbed for the thumbnail; it is five seconds into the video until
    /// ThumbPosition is set.
    /// </summary>
    protected TimeSpan m_refThumbPosition = TimeSpan.FromSeconds(5);
    /// <summary>
    /// Initial title, kept until a user assignment or an automatic proposal passes
    /// ValidateTitleChange.
    /// </summary>
    protected string m_refTitle = "FileName";
    protected System.IO.Stream m_refStream;
    /// <summary>
    /// Thumbnail size defaults to 100 by 100 and is replaced by the measured size of the rendered
    /// or overridden image whenever that size is not empty.
    /// </summary>
    protected int m_refThumbnailWidth = 100;
    protected int m_refThumbnailHeight = 100;
    /// <summary>
    /// Becomes true at the first Title assignment made while m_bTitleUpdatedByUser is true and is
    /// never reset here, so from then on automatic title proposals are refused.
    /// </summary>
    private bool m_bUserHasSetTitle = false;
    /// <summary>
    /// True except during the automatic Title assignment in HandleSourceChanged, which lowers it
    /// around the call so ValidateTitleChange can tell a proposal from a user edit.
    /// </summary>
    private bool m_bTitleUpdatedByUser = true;
    /// <summary>
    /// Set by ChangeContentWithMediaControl and consumed by the next HandleSourceChanged, which
    /// then keeps IsContineousPlayPending instead of clearing it.
    /// </summary>
    protected bool m_bHasContineousPlayBeenExplicitelySet = false;
    
    /// <summary>
    /// La durée de la vidéo.
    /// </summary>
    public TimeSpan Duration
    {
      get
      {
        return m_refDuration;
      }
      // CanSeek is derived before any notification, so Duration listeners already see the updated
      // seek flag and CanSeek events fire first. TimeSpan.Zero gives CanSeek false and 00:01:30
      // gives true. Nothing is raised when the value is unchanged.
      protected set
      {
        TimeSpan oldvalue = m_refDuration;
        if (m_refDuration != value) {
          m_refDuration = value;
          this.CanSeek = value > TimeSpan.Zero;
          NotifyPropertyChanged("Duration");
          RaiseDurationChanged(oldvalue, m_refDuration);
        }
      }
    }

    /// <summary>
    /// Backing delegate for DurationChanged, changed only through the compare-exchange loops in the
    /// accessors below.
    /// </summary>
    private IFWPropertyChangedEventHandler<TimeSpan> m_DurationChanged;
    public event IFWPropertyChangedEventHandler<TimeSpan> DurationChanged
    {
      // Lock-free subscription: the handler is combined into a snapshot of the delegate and
      // published with Interlocked.CompareExchange. If another thread replaced the delegate
      // meanwhile, the returned value differs from the snapshot and the loop retries with the
      // fresh delegate, so concurrent adds are not lost.
      add
      {
        IFWPropertyChangedEventHandler<TimeSpan> refCurrentHandler = m_DurationChanged;
        IFWPropertyChangedEventHandler<TimeSpan> refOldHandler;
        do {
          refOldHandler = refCurrentHandler;
          IFWPropertyChangedEventHandler<TimeSpan> refNewHandler = (IFWPropertyChangedEventHandler<TimeSpan>)global::System.Delegate.Combine(refOldHandler, value);
          refCurrentHandler = global::System.Threading.Interlocked.CompareExchange(ref m_DurationChanged, refNewHandler, refOldHandler);
        }
        while (refCurrentHandler != refOldHandler);
      }
      // Mirror of the add loop using Delegate.Remove; removing a handler that is not subscribed
      // returns the same delegate, so the first exchange succeeds and nothing changes.
      remove
      {
        IFWPropertyChangedEventHandler<TimeSpan> refCurrentHandler = m_DurationChanged;
        IFWPropertyChangedEventHandler<TimeSpan> refOldHandler;
        do {
          refOldHandler = refCurrentHandler;
          IFWPropertyChangedEventHandler<TimeSpan> refNewHandler = (IFWPropertyChangedEventHandler<TimeSpan>)global::System.Delegate.Remove(refOldHandler, value);
          refCurrentHandler = global::System.Threading.Interlocked.CompareExchange(ref m_DurationChanged, refNewHandler, refOldHandler);
        }
        while (refCurrentHandler != refOldHandler);
      }
    }
    /// <summary>
    /// Sends old and new values to DurationChanged subscribers; with no subscriber the call does
    /// nothing.
    /// </summary>
    protected void RaiseDurationChanged(TimeSpan refOldValue, TimeSpan refNewValue) {
      if (m_DurationChanged != null) {
        m_DurationChanged(this, new IFWPropertyChangedEventArgs<TimeSpan>(refOldValue, refNewValue));
      }
    } 
    
    /// <summary>
    /// La largeur de rendu de la vidéo.
    /// </summary>
    protected int m_refVideoWidth;
    public int VideoWidth
    {
      get
      {
        return m_refVideoWidth;
      }
      // Written only from this class and derived ones, through InitializeVideoAttributes or the
      // video-info callback; equal values raise nothing.
      protected set
      {
        int oldvalue = m_refVideoWidth;
        if (m_refVideoWidth != value) {
          m_refVideoWidth = value;
          NotifyPropertyChanged("VideoWidth");
          RaiseVideoWidthChanged(oldvalue, m_refVideoWidth);
        }
      }
    }

    /// <summary>
    /// Same compare-exchange subscription pattern as DurationChanged.
    /// </summary>
    private IFWPropertyChangedEventHandler<int> m_VideoWidthChanged;
    public event IFWPropertyChangedEventHandler<int> VideoWidthChanged
    {
      add
      {
        IFWPropertyChangedEventHandler<int> refCurrentHandler = m_VideoWidthChanged;
        IFWPropertyChangedEventHandler<int> refOldHandler;
        do {
          refOldHandler = refCurrentHandler;
          IFWPropertyChangedEventHandler<int> refNewHandler = (IFWPropertyChangedEventHandler<int>)global::System.Delegate.Combine(refOldHandler, value);
          refCurrentHandler = global::System.Threading.Interlocked.CompareExchange(ref m_VideoWidthChanged, refNewHandler, refOldHandler);
        }
        while (refCurrentHandler != refOldHandler);
      }
      remove
      {
        IFWPropertyChangedEventHandler<int> refCurrentHandler = m_VideoWidthChanged;
        IFWPropertyChangedEventHandler<int> refOldHandler;
        do {
          refOldHandler = refCurrentHandler;
          IFWPropertyChangedEventHandler<int> refNewHandler = (IFWPropertyChangedEventHandler<int>)global::System.Delegate.Remove(refOldHandler, value);
          refCurrentHandler = global::System.Threading.Interlocked.CompareExchange(ref m_VideoWidthChanged, refNewHandler, refOldHandler);
        }
        while (refCurrentHandler != refOldHandler);
      }
    }
    protected void RaiseVideoWidthChanged(int refOldValue, int refNewValue) {
      if (m_VideoWidthChanged != null) {
        m_VideoWidthChanged(this, new IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
      }
    } 
    
    /// <summary>
    /// La hauteur de rendu de la vidéo.
    /// </summary>
    protected int m_refVideoHeight;
    public int VideoHeight
    {
      get
      {
        return m_refVideoHeight;
      }
      // Follows the same rules as VideoWidth; the two are assigned one after the other, so a
      // VideoWidthChanged listener still sees the previous height.
      protected set
      {
        int oldvalue = m_refVideoHeight;
        if (m_refVideoHeight != value) {
          m_refVideoHeight = value;
          NotifyPropertyChanged("VideoHeight");
          RaiseVideoHeightChanged(oldvalue, m_refVideoHeight);
        }
      }
    }

    private IFWPropertyChangedEventHandler<int> m_VideoHeightChanged;
    public event IFWPropertyChangedEventHandler<int> VideoHeightChanged
    {
      add
      {
        IFWPropertyChangedEventHandler<int> refCurrentHandler = m_VideoHeightChanged;
        IFWPropertyChangedEventHandler<int> refOldHandler;
        do {
          refOldHandler = refCurrentHandler;
          IFWPropertyChangedEventHandler<int> refNewHandler = (IFWPropertyChangedEventHandler<int>)global::System.Delegate.Combine(refOldHandler, value);
          refCurrentHandler = global::System.Threading.Interlocked.CompareExchange(ref m_VideoHeightChanged, refNewHandler, refOldHandler);
        }
        while (refCurrentHandler != refOldHandler);
      }
      remove
      {
        IFWPropertyChangedEventHandler<int> refCurrentHandler = m_VideoHeightChanged;
        IFWPropertyChangedEventHandler<int> refOldHandler;
        do {
          refOldHandler = refCurrentHandler;
          IFWPropertyChangedEventHandler<int> refNewHandler = (IFWPropertyChangedEventHandler<int>)global::System.Delegate.Remove(refOldHandler, value);
          refCurrentHandler = global::System.Threading.Interlocked.CompareExchange(ref m_VideoHeightChanged, refNewHandler, refOldHandler);
        }
        while (refCurrentHandler != refOldHandler);
      }
    }
    protected void RaiseVideoHeightChanged(int refOldValue, int refNewValue) {
      if (m_VideoHeightChanged != null) {
        m_VideoHeightChanged(this, new IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
      }
    }

    /// <summary>
    /// Position de la création de la vignette dans la vidéo
    /// </summary>
    public TimeSpan ThumbPosition
    {
      get
      {
        return m_refThumbPosition;
      }
      // HandleThumbPositionChanged runs before the notifications, so thumbnail subscribers learn
      // of the invalidation before ThumbPosition listeners do. The new position only affects
      // frames grabbed by later CreateThumb calls.
      set
      {
        TimeSpan oldvalue = m_refThumbPosition;
        if (m_refThumbPosition != value) {
          m_refThumbPosition = value;
          HandleThumbPositionChanged(oldvalue, m_refThumbPosition);
          NotifyPropertyChanged("ThumbPosition");
          RaiseThumbPositionChanged(oldvalue, m_refThumbPosition);
        }
      }
    }

    private IFWPropertyChangedEventHandler<TimeSpan> m_ThumbPositionChanged;
    public event IFWPropertyChangedEventHandler<TimeSpan> ThumbPositionChanged
    {
      add
      {
        IFWPropertyChangedEventHandler<TimeSpan> refCurrentHandler = m_ThumbPositionChanged;
        IFWPropertyChangedEventHandler<TimeSpan> refOldHandler;
        do {
          refOldHandler = refCurrentHandler;
          IFWPropertyChangedEventHandler<TimeSpan> refNewHandler = (IFWPropertyChangedEventHandler<TimeSpan>)global::System.Delegate.Combine(refOldHandler, value);
          refCurrentHandler = global::System.Threading.Interlocked.CompareExchange(ref m_ThumbPositionChanged, refNewHandler, refOldHandler);
        }
        while (refCurrentHandler != refOldHandler);
      }
      remove
      {
        IFWPropertyChangedEventHandler<TimeSpan> refCurrentHandler = m_ThumbPositionChanged;
        IFWPropertyChangedEventHandler<TimeSpan> refOldHandler;
        do {
          refOldHandler = refCurrentHandler;
          IFWPropertyChangedEventHandler<TimeSpan> refNewHandler = (IFWPropertyChangedEventHandler<TimeSpan>)global::System.Delegate.Remove(refOldHandler, value);
          refCurrentHandler = global::System.Threading.Interlocked.CompareExchange(ref m_ThumbPositionChanged, refNewHandler, refOldHandler);
        }
        while (refCurrentHandler != refOldHandler);
      }
    }
    protected void RaiseThumbPositionChanged(TimeSpan refOldValue, TimeSpan refNewValue) {
      if (m_ThumbPositionChanged != null) {
        m_ThumbPositionChanged(this, new IFWPropertyChangedEventArgs<TimeSpan>(refOldValue, refNewValue));
      }
    }
    /// <summary>
    /// Signals invalidation only when a thumbnail exists or is in progress; it clears neither
    /// m_refThumbnail nor the created flag, so rebuilding is left to ThumbnailInvalidated
    /// subscribers.
    /// </summary>
    protected virtual void HandleThumbPositionChanged(TimeSpan refOldValue, TimeSpan refNewValue) {
      if (IsThumbnailCreated || IsThumbnailCreating) {
        RaiseThumbnailInvalidated();
      }
    }

    /// <summary>
    /// Derived from Duration in its setter; no other code here writes it.
    /// </summary>
    protected bool m_refCanSeek;

    /// <summary>
    /// Le boolean qui indique si on peut se déplacer sur la vidéo.
    /// </summary>
    public bool CanSeek
    {
      get
      {
        return m_refCanSeek;
      }
      // Raises CanSeekChanged only on a real change, so a duration going from 10 s to 20 s leaves
      // CanSeek true and silent.
      protected set
      {
        bool oldvalue = m_refCanSeek;
        if (m_refCanSeek != value) {
          m_refCanSeek = value;
          NotifyPropertyChanged("CanSeek");
          RaiseCanSeekChanged(oldvalue, m_refCanSeek);
        }
      }
    }

    private IFWPropertyChangedEventHandler<bool> m_CanSeekChanged;
    public event IFWPropertyChangedEventHandler<bool> CanSeekChanged
    {
      add
      {
        IFWPropertyChangedEventHandler<bool> refCurrentHandler = m_CanSeekChanged;
        IFWPropertyChangedEventHandler<bool> refOldHandler;
        do {
          refOldHandler = refCurrentHandler;
          IFWPropertyChangedEventHandler<bool> refNewHandler = (IFWPropertyChangedEventHandler<bool>)global::System.Delegate.Combine(refOldHandler, value);
          refCurrentHandler = global::System.Threading.Interlocked.CompareExchange(ref m_CanSeekChanged, refNewHandler, refOldHandler);
        }
        while (refCurrentHandler != refOldHandler);
      }
      remove
      {
        IFWPropertyChangedEventHandler<bool> refCurrentHandler = m_CanSeekChanged;
        IFWPropertyChangedEventHandler<bool> refOldHandler;
        do {
          refOldHandler = refCurrentHandler;
          IFWPropertyChangedEventHandler<bool> refNewHandler = (IFWPropertyChangedEventHandler<bool>)global::System.Delegate.Remove(refOldHandler, value);
          refCurrentHandler = global::System.Threading.Interlocked.CompareExchange(ref m_CanSeekChanged, refNewHandler, refOldHandler);
        }
        while (refCurrentHandler != refOldHandler);
      }
    }
    protected void RaiseCanSeekChanged(bool refOldValue, bool refNewValue) {
      if (m_CanSeekChanged != null) {
        m_CanSeekChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
      }
    }
    protected virtual void HandleCanSeekPositionChanged(bool refOldValue, bool refNewValue) {
    }
    /// <summary>
    /// Le titre du média.
    /// </summary>
    public string Title
    {
      get
      {
        return m_refTitle;
      }
      // Unlike the other setters, the decision is delegated to ValidateTitleChange, which may
      // accept an unchanged value; HandleTitleChanged then runs before the property and typed
      // notifications.
      set
      {
        var oldvalue = m_refTitle;

        if (ValidateTitleChange(oldvalue, value)) {
          m_refTitle = value;
          HandleTitleChanged(oldvalue, m_refTitle);
          NotifyPropertyChanged("Title");
          RaiseTitleChanged(oldvalue, m_refTitle);
        }
      }
    }

    /// <summary>
    /// Hook for derived classes, called after the field is updated and before any notification.
    /// </summary>
    protected virtual void HandleTitleChanged(string refOldValue, string refNewValue) { }

    //
    // Titre : Il mÃ©rite une exception : il y a une part dâ€˜automatisme
    //

    protected virtual bool ValidateTitleChange(string refOldValue, string refRequestedValue) {
      //
      // On n'a pas encore dÃ©fini de titre par l'utilisateur => Il y a de la place pour l'automatisme
      //

      if (!m_bUserHasSetTitle) {
        // First user assignment: it is accepted even if equal to the current title, and it locks
        // out every later automatic proposal. Before that point an automatic proposal passes only
        // when it differs from the current title.
        if (m_bTitleUpdatedByUser) {
          // L'utilisateur est en train de dÃ©finir un titre
          m_bUserHasSetTitle = true;
          return true;
        }
        else {
          //
          // La source a bien changÃ© => remplacer le titre
          //
          return refOldValue != refRequestedValue;
        }
      }
      //
      // Le titre a dÃ©jÃ  Ã©tÃ© dÃ©fini par l'utilisateur => pas de changements auto.
      //
      else {
        if (m_bTitleUpdatedByUser) {
          return true;
        }
        else {
          return false;
        }
      }

    }

    
    private IFWPropertyChangedEventHandler<string> m_TitleChanged;
    public event IFWPropertyChangedEventHandler<string> TitleChanged
    {
      add
      {
        IFWPropertyChangedEventHandler<string> refCurrentHandler = m_TitleChanged;
        IFWPropertyChangedEventHandler<string> refOldHandler;
        do {
          refOldHandler = refCurrentHandler;
          IFWPropertyChangedEventHandler<string> refNewHandler = (IFWPropertyChangedEventHandler<string>)global::System.Delegate.Combine(refOldHandler, value);
          refCurrentHandler = global::System.Threading.Interlocked.CompareExchange(ref m_TitleChanged, refNewHandler, refOldHandler);
        }
        while (refCurrentHandler != refOldHandler);
      }
      remove
      {
        IFWPropertyChangedEventHandler<string> refCurrentHandler = m_TitleChanged;
        IFWPropertyChangedEventHandler<string> refOldHandler;
        do {
          refOldHandler = refCurrentHandler;
          IFWPropertyChangedEventHandler<string> refNewHandler = (IFWPropertyChangedEventHandler<string>)global::System.Delegate.Remove(refOldHandler, value);
          refCurrentHandler = global::System.Threading.Interlocked.CompareExchange(ref m_TitleChanged, refNewHandler, refOldHandler);
        }
        while (refCurrentHandler != refOldHandler);
      }
    }
    protected void RaiseTitleChanged(string refOldValue, string refNewValue) {
      if (m_TitleChanged != null) {
        m_TitleChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
      }
    } 

    #region IIFWIconable members

    /// <summary>
    /// Icon representing the VM
    /// </summary>
    public SellaNex.Common.IFWIcon Icon
    {
      get
      {
        // Fixed icon from the shared media icons, whatever the source.
        return IFWMediaIcons.Video;
      }
    }

    #endregion
    //
    // Media type
    //

    /// <summary>
    /// Indique si la propriété est un stream ou non.
    /// </summary>
    public bool IsStream
    {
      get
      {
        // A null source, or one the base class rejects, is treated as not a stream.
        if (this.Source == null || !base.IsSourceUriValid())
          return false;

        return this.Source.Scheme.StartsWith("mms")
            || this.Source.Scheme.StartsWith("rtsp")
            || this.Source.Scheme.StartsWith("rtp")
            || this.Source.Scheme.StartsWith("udp")
            || this.Source.Scheme.StartsWith("http")
            || this.Source.Scheme.StartsWith("tcp");
      }
    }

    /// <summary>
    /// Indique si le protocole utilisé est supporté.
    /// </summary>
    public bool IsProtocolUnsupported
    {
      get
      {
        if (this.Source == null || !base.IsSourceUriValid())
          return false;

        
        // Only the exact scheme https is flagged, so an https source is at the same time a stream
        // and unsupported, which ComputeDesiredState turns into an error state.
        return this.Source.Scheme.Equals("https");
      }
    }

    /// <summary>
    /// Whether playback should carry on into the next content; set by the two ChangeContent
    /// variants and cleared by HandleSourceChanged unless the explicit flag is pending.
    /// </summary>
    protected bool m_bIsContinueousPlayPending;

    public bool IsContineousPlayPending
    {
      get { return m_bIsContinueousPlayPending; }
      set { m_bIsContinueousPlayPending = value; }
    }
    #region Events d'arbre

    /// <summary>
    /// Static tree-event descriptor shared by all instances; subscriptions and raises go through
    /// the base tree-event methods, with this instance as the source.
    /// </summary>
    public static IFWTreeEvent AnnotationsChangedTreeEvent = new IFWTreeEvent("AnnotationsChanged", IFWRoutingMode.Cascading);

    public event IFWTreeEventHandler AnnotationsChanged
    {
      add { AddTreeEventHandler(AnnotationsChangedTreeEvent, value); }
      remove { RemoveTreeEventHandler(AnnotationsChangedTreeEvent, value); }
    }

    public void RaiseAnnotationsChanged()
    {
      RaiseEvent(new IFWTreeEventArgs(AnnotationsChangedTreeEvent, this));
    }

    public static IFWTreeEvent AllowAnnotationsChangedTreeEvent = new IFWTreeEvent("AllowAnnotationsChanged", IFWRoutingMode.Cascading);

    public event IFWTreeEventHandler AllowAnnotationsChanged
    {
      add { AddTreeEventHandler(AllowAnnotationsChangedTreeEvent, value); }
      remove { RemoveTreeEventHandler(AllowAnnotationsChangedTreeEvent, value); }
    }

    public void RaiseAllowAnnotationsChanged()
    {
      RaiseEvent(new IFWTreeEventArgs(AllowAnnotationsChangedTreeEvent, this));
    }
    #endregion

    /// <summary>
    /// Initialize video attributes.
    /// </summary>
    /// <param name="timDuration">Video duration.</param>
    /// <param name="nNativeWidth">Video file native width.</param>
    /// <param name="nNativeHeight">Video file native height.</param>
    public void InitializeVideoAttributes(TimeSpan timDuration, int nNativeWidth, int nNativeHeight) {
      // Each assignment goes through its setter, so only changed values raise events, and Duration
      // also updates CanSeek; in this order, Duration and CanSeek listeners run before width and
      // height are updated.
      Duration = timDuration;
      VideoWidth = nNativeWidth;
      VideoHeight = nNativeHeight;
    }

    /// <summary>
    /// Change le média en cours de lecture sans lecture continue.
    /// </summary>
    /// <param name="refContent"></param>
    [IFWComposerAnimatedAction(ImpactedProperties = new string[] { "Source" })]
    [IFWViewModelInterfaceMethod(Description = "Change content.")]
    [IFWComposer(Category = "Video", SubCategory = "Content", Family = " ", DisplayedName = "Change content (without continuous playback)",
       Description = "Replace current video with new content located at a specified URI.", IsBrowsable = false)]
    public override void ChangeContent([IFWViewModelInterfaceMethodArgument(Description = "URI"),
      IFWComposer(DisplayedName = "URI")] Uri refContent) {
      // Clears the pending flag without setting the explicit flag, so the following
      // HandleSourceChanged clears it again and continuous play stays off.
      IsContineousPlayPending = false;
      base.ChangeContent(refContent);
    }

    /// <summary>
    /// Change le média en cours de lecture avec contrôle au point d'arrêt de la vidéo courante.
    /// </summary>
    /// <param name="refContent"></param>
    /// <param name="bContinuePlaying"></param>
    [IFWComposer(Category = "Video", SubCategory = "Content", Family = " ", DisplayedName = "Change content", Description = "Replace current video with new content located at a specified URI.", IsBrowsable = true)]
    [IFWViewModelInterfaceMethod(Description = "Change content with media control.")]
    public void ChangeContentWithMediaControl([IFWViewModelInterfaceMethodArgument(Description = "URI"),
      IFWComposer(DisplayedName = "URI")] System.Uri refContent, [IFWComposer(DisplayedName = "Continue playing")] bool bContinuePlaying)
    {
      // Set before base.ChangeContent so that HandleSourceChanged, when it handles the resulting
      // source change, keeps the requested value instead of clearing it.
      m_bHasContineousPlayBeenExplicitelySet = true;
      IsContineousPlayPending = bContinuePlaying;
      
      try {
        // Building a FileInfo from the local path serves only as a check: if it throws
        // ArgumentException, base.ChangeContent is skipped and the error is logged with high
        // priority. The explicit flag then stays set for whichever source change comes next.
        FileInfo fileInfo = new FileInfo(refContent.LocalPath);
        base.ChangeContent(refContent);
      }
      catch (ArgumentException ae) {
        IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Error during the change of media content with '"
          + refContent.OriginalString + "' (" + ae.Message + ")", IFWLogPriority.High);
      }
    }

    /// <summary>
    /// Récupère le titre par défaut correspondant au nom du fichier sans l'extension.
    /// </summary>
    /// <returns>Return le titre.</returns>
    [IFWViewModelInterfaceMethod(Description = "Retrieve the default file name without extension")]
    public string GetTitle()
    {
      string strTitle;
      if (Source != null)
      {
        try
        {
          strTitle = System.IO.Path.GetFileNameWithoutExtension(Source.OriginalString);
        }
        catch (Exception)
        {
          strTitle = "";
        }
      }
      else
      {
        return "";
      }
      return strTitle;
    }

    /// <summary>
    /// Handle source change
    /// </summary>
    /// <param name="refOldValue"/>
    /// <param name="refNewValue"/>
    protected override void HandleSourceChanged(Uri refOldValue, Uri refNewValue)
    {
      // Consumes the one-shot flag from ChangeContentWithMediaControl; any other source change
      // cancels continuous play.
      if (m_bHasContineousPlayBeenExplicitelySet)
      {
        m_bHasContineousPlayBeenExplicitelySet = false;
      }
      else {
        IsContineousPlayPending = false;
      }
      base.HandleSourceChanged(refOldValue, refNewValue);
      // Do a replacement => Propose a new title based on the source
      m_bTitleUpdatedByUser = false;
      // Lowering m_bTitleUpdatedByUser around this assignment makes ValidateTitleChange treat it
      // as an automatic proposal. The flag must be restored right after, or later user edits would
      // be refused once a user title exists.
      Title = GetTitle();
      m_bTitleUpdatedByUser = true;
      // Raised unconditionally, unlike on the ThumbPosition path, so subscribers hear of it even
      // when no thumbnail was ever made.
      RaiseThumbnailInvalidated();
    }

    protected override void HandleFileExistingStatusChanged(SellaNex.Common.IFWFileExistingStatus refOldValue, SellaNex.Common.IFWFileExistingStatus refNewValue)
    {
      // Video infos are requested only when the file becomes existing; other status changes go
      // straight to the base handler.
      if (refNewValue == IFWFileExistingStatus.Existing)
      {
        if (Source != null)
        {
          try
          {
            // Results are delivered to OnVideoInfoRetrieved; exceptions thrown by this call are
            // logged at debug level and not rethrown.
            IFWMediaHelper.GetVideoInfos(Source, OnVideoInfoRetrieved, true);
          }
          catch (Exception exception)
          {
            IFWLoggerHelper.WriteDebugEntry(ServicesLocator, "Can't get size of video '" + Source + "'.\n" + exception,
                                            IFWLogPriority.Medium);
          }
        }
      }

      base.HandleFileExistingStatusChanged(refOldValue, refNewValue);
    }

    /// <summary>
    /// Duration is taken whenever infos exist, even if the display size is empty. The size is
    /// truncated, so 1279.6 by 719.5 becomes 1279 by 719. An empty size or null infos keeps the
    /// previous width and height and logs a debug entry.
    /// </summary>
    private void OnVideoInfoRetrieved(IFWVideoInfos infos)
    {
      if (infos != null)
      { Duration = infos.Duration; }

      if (infos != null && infos.DisplaySize.IsEmpty == false)
      {
        VideoWidth = (int)infos.DisplaySize.Width;
        VideoHeight = (int)infos.DisplaySize.Height;
      }
      else
      {
        IFWLoggerHelper.WriteDebugEntry(ServicesLocator, "Can't get size of video '" + Source + "'.\n",
                                        IFWLogPriority.Medium);
      }
    }

    protected override IFWAbstractStateVM ComputeDesiredState()
    {
      // Refines the base state: only nominal and loading results are adjusted, and any other state
      // passes through unchanged.
      IFWAbstractStateVM refDesiredState = base.ComputeDesiredState();

      if (refDesiredState is IFWNominalStateVM)
      {
        if (!IsStream && FileSize == (long)IFWFileSize.UNKNOWN_SIZE || IsProtocolUnsupported)
        {
          refDesiredState = new IFWErrorStateVM("Unsupported stream : '" + Source.OriginalString);
        }
      }

      // A stream is never left loading: a loading result becomes nominal. Because this runs after
      // the error check, it only sees states the base returned as loading.
      if (refDesiredState is IFWLoadingStateVM && IsStream)
      {
        refDesiredState = new IFWNominalStateVM();
      }
      return refDesiredState;
    }
    #region Thumbnail
    /// <summary>
    /// Null until a frame grab succeeds, an override is applied, or the fallback icon is used for
    /// an unrendered scheme.
    /// </summary>
    protected Uri m_refThumbnail;
    /// <summary>
    /// Adresse de la vignette associée à la vidéo
    /// </summary>
    public Uri Thumbnail
    {
      // Reading the getter can start a thumbnail creation: with no thumbnail and none in progress
      // it calls CreateThumb. The image may then arrive only later through ThumbnailCreated, which
      // renotifies Thumbnail. With a null Source the read returns null each time.
      get
      {
        if (m_refThumbnail == null && !IsThumbnailCreating) {
          CreateThumb();
        }
        return m_refThumbnail;
      }
      // Goes through ValidateThumbnailChange, which by default accepts only a different URI; in
      // this class it is called from OverrideThumbnail.
      set
      {
        var oldvalue = m_refThumbnail;

        if (ValidateThumbnailChange(oldvalue, value)) {
          m_refThumbnail = value;
          HandleThumbnailChanged(oldvalue, m_refThumbnail);
          NotifyPropertyChanged("Thumbnail");
          RaiseThumbnailChanged(oldvalue, m_refThumbnail);
        }
      }
    }

    private IFWPropertyChangedEventHandler<Uri> m_ThumbnailChanged;
    public event IFWPropertyChangedEventHandler<Uri> ThumbnailChanged
    {
      add
      {
        IFWPropertyChangedEventHandler<Uri> refCurrentHandler = m_ThumbnailChanged;
        IFWPropertyChangedEventHandler<Uri> refOldHandler;
        do {
          refOldHandler = refCurrentHandler;
          IFWPropertyChangedEventHandler<Uri> refNewHandler = (IFWPropertyChangedEventHandler<Uri>)global::System.Delegate.Combine(refOldHandler, value);
          refCurrentHandler = global::System.Threading.Interlocked.CompareExchange(ref m_ThumbnailChanged, refNewHandler, refOldHandler);
        }
        while (refCurrentHandler != refOldHandler);
      }
      remove
      {
        IFWPropertyChangedEventHandler<Uri> refCurrentHandler = m_ThumbnailChanged;
        IFWPropertyChangedEventHandler<Uri> refOldHandler;
        do {
          refOldHandler = refCurrentHandler;
          IFWPropertyChangedEventHandler<Uri> refNewHandler = (IFWPropertyChangedEventHandler<Uri>)global::System.Delegate.Remove(refOldHandler, value);
          refCurrentHandler = global::System.Threading.Interlocked.CompareExchange(ref m_ThumbnailChanged, refNewHandler, refOldHandler);
        }
        while (refCurrentHandler != refOldHandler);
      }
    }
    protected void RaiseThumbnailChanged(Uri refOldValue, Uri refNewValue) {
      if (m_ThumbnailChanged != null) {
        m_ThumbnailChanged(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
      }
    }

    /// <summary>
    /// Uri overloads != by value, so two equal URIs built separately count as unchanged.
    /// </summary>
    protected virtual bool ValidateThumbnailChange(Uri refOldValue, Uri refRequestedValue) { return refOldValue != refRequestedValue; }

    protected virtual void HandleThumbnailChanged(Uri refOldValue, Uri refNewValue) { }

    /// <summary>
    /// Marks that m_refThumbnail holds a generated or overridden image; changing it also renotifies
    /// Thumbnail, so bindings re-read the getter.
    /// </summary>
    protected bool m_refIsThumbnailCreated;

    public bool IsThumbnailCreated
    {
      get
      {
        return m_refIsThumbnailCreated;
      }
      set
      {
        if (m_refIsThumbnailCreated != value) {
          m_refIsThumbnailCreated = value;
          NotifyPropertyChanged("IsThumbnailCreated");
          NotifyPropertyChanged("Thumbnail");
        }
      }
    }
    /// <summary>
    /// True between CreateThumb starting a frame grab and the callback finishing; it stops the
    /// Thumbnail getter from starting a second grab.
    /// </summary>
    protected bool m_refIsThumbnailCreating = false;

    public bool IsThumbnailCreating
    {
      get
      {
        return m_refIsThumbnailCreating;
      }
      set
      {
        if (m_refIsThumbnailCreating != value) {
          m_refIsThumbnailCreating = value;
          NotifyPropertyChanged("IsThumbnailCreating");
        }
      }
    }

    public int ThumbnailWidth
    {
      get
      {
        return m_refThumbnailWidth;
      }
      set
      {
        if (m_refThumbnailWidth != value) {
          m_refThumbnailWidth = value;
          NotifyPropertyChanged("ThumbnailWidth");
        }
      }
    }
    public int ThumbnailHeight
    {
      get
      {
        return m_refThumbnailHeight;
      }
      set
      {
        if (m_refThumbnailHeight != value) {
          m_refThumbnailHeight = value;
          NotifyPropertyChanged("ThumbnailHeight");
        }
      }
    }

    private EventHandler<IFWThumbnailGenerationInfos> m_ThumbnailCreated;
    public event EventHandler<IFWThumbnailGenerationInfos> ThumbnailCreated
    {
      add
      {
        EventHandler<IFWThumbnailGenerationInfos> refCurrentHandler = m_ThumbnailCreated;
        EventHandler<IFWThumbnailGenerationInfos> refOldHandler;
        do {
          refOldHandler = refCurrentHandler;
          EventHandler<IFWThumbnailGenerationInfos> refNewHandler = (EventHandler<IFWThumbnailGenerationInfos>)global::System.Delegate.Combine(refOldHandler, value);
          refCurrentHandler = global::System.Threading.Interlocked.CompareExchange(ref m_ThumbnailCreated, refNewHandler, refOldHandler);
        }
        while (refCurrentHandler != refOldHandler);
      }
      remove
      {
        EventHandler<IFWThumbnailGenerationInfos> refCurrentHandler = m_ThumbnailCreated;
        EventHandler<IFWThumbnailGenerationInfos> refOldHandler;
        do {
          refOldHandler = refCurrentHandler;
          EventHandler<IFWThumbnailGenerationInfos> refNewHandler = (EventHandler<IFWThumbnailGenerationInfos>)global::System.Delegate.Remove(refOldHandler, value);
          refCurrentHandler = global::System.Threading.Interlocked.CompareExchange(ref m_ThumbnailCreated, refNewHandler, refOldHandler);
        }
        while (refCurrentHandler != refOldHandler);
      }
    }
    /// <summary>
    /// Renotifies Thumbnail before calling handlers, so bound views re-read the image before
    /// subscribers run.
    /// </summary>
    protected void RaiseThumbnailCreated(IFWThumbnailGenerationInfos refArgument) {
      NotifyPropertyChanged("Thumbnail");
      if (m_ThumbnailCreated != null) {
        m_ThumbnailCreated(this, refArgument);
      }
    }

    private EventHandler<IFWThumbnailGenerationInfos> m_ThumbnailFailed;
    public event EventHandler<IFWThumbnailGenerationInfos> ThumbnailFailed
    {
      add
      {
        EventHandler<IFWThumbnailGenerationInfos> refCurrentHandler = m_ThumbnailFailed;
        EventHandler<IFWThumbnailGenerationInfos> refOldHandler;
        do {
          refOldHandler = refCurrentHandler;
          EventHandler<IFWThumbnailGenerationInfos> refNewHandler = (EventHandler<IFWThumbnailGenerationInfos>)global::System.Delegate.Combine(refOldHandler, value);
          refCurrentHandler = global::System.Threading.Interlocked.CompareExchange(ref m_ThumbnailFailed, refNewHandler, refOldHandler);
        }
        while (refCurrentHandler != refOldHandler);
      }
      remove
      {
        EventHandler<IFWThumbnailGenerationInfos> refCurrentHandler = m_ThumbnailFailed;
        EventHandler<IFWThumbnailGenerationInfos> refOldHandler;
        do {
          refOldHandler = refCurrentHandler;
          EventHandler<IFWThumbnailGenerationInfos> refNewHandler = (EventHandler<IFWThumbnailGenerationInfos>)global::System.Delegate.Remove(refOldHandler, value);
          refCurrentHandler = global::System.Threading.Interlocked.CompareExchange(ref m_ThumbnailFailed, refNewHandler, refOldHandler);
        }
        while (refCurrentHandler != refOldHandler);
      }
    }
    protected void RaiseThumbnailFailed(IFWThumbnailGenerationInfos refArgument) {
      if (m_ThumbnailFailed != null) {
        m_ThumbnailFailed(this, refArgument);
      }
    }

    private EventHandler m_ThumbnailInvalidated;
    public event EventHandler ThumbnailInvalidated
    {
      add
      {
        EventHandler refCurrentHandler = m_ThumbnailInvalidated;
        EventHandler refOldHandler;
        do {
          refOldHandler = refCurrentHandler;
          EventHandler refNewHandler = (EventHandler)global::System.Delegate.Combine(refOldHandler, value);
          refCurrentHandler = global::System.Threading.Interlocked.CompareExchange(ref m_ThumbnailInvalidated, refNewHandler, refOldHandler);
        }
        while (refCurrentHandler != refOldHandler);
      }
      remove
      {
        EventHandler refCurrentHandler = m_ThumbnailInvalidated;
        EventHandler refOldHandler;
        do {
          refOldHandler = refCurrentHandler;
          EventHandler refNewHandler = (EventHandler)global::System.Delegate.Remove(refOldHandler, value);
          refCurrentHandler = global::System.Threading.Interlocked.CompareExchange(ref m_ThumbnailInvalidated, refNewHandler, refOldHandler);
        }
        while (refCurrentHandler != refOldHandler);
      }
    }
    /// <summary>
    /// Handlers receive null as the event arguments.
    /// </summary>
    protected void RaiseThumbnailInvalidated() {
      if (m_ThumbnailInvalidated != null) {
        m_ThumbnailInvalidated(this, null);
      }
    }

    /// <summary>
    /// Create a thumbnail for the video
    /// </summary>
    public void CreateThumb()
    {
      // Without a source nothing happens, so the getter keeps returning null.
      if (Source != null)
      {
        // Only file and http schemes are rendered; https, rtsp and the rest get the large video
        // icon instead.
        if (CanCreateThumbnail(Source))
        {
          if (!IsThumbnailCreated)
          {
            // Set before the request so that a Thumbnail read during the grab does not start
            // another one.
            IsThumbnailCreating = true;
            IFWMediaHelper.GetImageFromVideo(Source, ThumbPosition, ThumbnailCreationCallback, true);
          }
          else
          {
            // Already created: re-announces the existing thumbnail with the current size instead
            // of grabbing a new frame.
            RaiseThumbnailCreated(new IFWThumbnailGenerationInfos()
            {
              ThumbnailSource = this.Source,
              Target = m_refThumbnail,
              ThumbnailHeight = this.ThumbnailHeight,
              ThumbnailWidth = this.ThumbnailWidth
            });
          }
        }
        else
        {
          // Fallback for other schemes; IsThumbnailCreated stays false, but m_refThumbnail is no
          // longer null, so the getter does not retry.
          m_refThumbnail = IFWMediaIcons.Video.Large;
          RaiseThumbnailCreated(new IFWThumbnailGenerationInfos()
          {
            ThumbnailSource = this.Source,
            Target = m_refThumbnail,
            ThumbnailHeight = this.ThumbnailHeight,
            ThumbnailWidth = this.ThumbnailWidth
          });
        }
      }
    }

    //
    // Vignettes
    //

    /// <summary>
    /// Suffixe utilisé pour la gestion des vignettes.
    /// </summary>
    protected static string s_strTHUMB_SUFFIX = "_thumb";

    /// <summary>
    /// Replaces the generated thumbnail with an external image. A null URI only clears the created
    /// flag and leaves the stored thumbnail and the creating flag as they are. Otherwise the image
    /// is stored through the Thumbnail setter, measured when possible, marked created and announced
    /// through ThumbnailInvalidated rather than ThumbnailCreated.
    /// </summary>
    public void OverrideThumbnail(Uri thumbnailUri)
    {
      if (thumbnailUri == null)
      {
        IsThumbnailCreated = false;
        return;
      }
      Thumbnail = thumbnailUri;

      try
      {

        // A failed measurement is logged and the previous thumbnail size kept; an empty size keeps
        // it as well.
        Size size = IFWMediaHelper.GetImageSizeFromUri(thumbnailUri);

        if (!size.IsEmpty)
        {
          ThumbnailWidth = (int)size.Width;
          ThumbnailHeight = (int)size.Height;
        }
      }
      catch (Exception e)
      {
        IFWLoggerHelper.WriteDebugEntry(null, "Can't get size of thumbnail '" + thumbnailUri + "'. " + e, IFWLogPriority.Medium);
      }
      IsThumbnailCreating = false;
      IsThumbnailCreated = true;
      RaiseThumbnailInvalidated();
    }

    /// <summary>
    /// Scheme comparison ignores case and is exact, so HTTP passes while https does not.
    /// </summary>
    protected bool CanCreateThumbnail(Uri refUri)
    {
      return (refUri.Scheme.ToLowerInvariant() == "file" || refUri.Scheme.ToLowerInvariant() == "http");
    }
    #endregion

    #region private method
    /// <summary>
    /// Callback of the frame grab started by CreateThumb; it receives either a rendered image or a
    /// failure.
    /// </summary>
    void ThumbnailCreationCallback(IFWAsyncVideoBitmapRenderResult result)
    {
      if (result.Succeed)
      {
        // Without a running application there is no dispatcher to post to, so the result is
        // dropped.
        if (Application.Current == null || Application.Current.Dispatcher == null)
          return;

         // The image and its measured size are stored on the callback's thread before the
         // dispatched block copies them into the event arguments.
         m_refThumbnail = result.RenderedImage;


          IsThumbnailCreated = true;
          try
          {
            Size size = IFWMediaHelper.GetImageSizeFromUri(result.RenderedImage);
            if (!size.IsEmpty)
            {
              ThumbnailWidth = (int)size.Width;
              ThumbnailHeight = (int)size.Height;
            }
          }
          catch (Exception e)
          {
            IFWLoggerHelper.WriteDebugEntry(null, "Can't get size of thumbnail '" + result.RenderedImage + "'. " + e, IFWLogPriority.Medium);
          }

          // Clearing the creating flag and raising ThumbnailCreated are posted to the application
          // dispatcher at Normal priority, so subscribers run on that dispatcher's thread.
          Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate()
          {
            IsThumbnailCreating = false;
            IsThumbnailCreated = true;
            RaiseThumbnailCreated(new IFWThumbnailGenerationInfos()
            {
              ThumbnailSource = this.Source,
              Target = m_refThumbnail,
              ThumbnailHeight = this.ThumbnailHeight,
              ThumbnailWidth = this.ThumbnailWidth
            });
          });
       }
      else
      {
        // Failure: the creating flag is cleared, so a later Thumbnail read can retry, and
        // ThumbnailFailed carries the source and current size but no target.
        IsThumbnailCreating = false;
        RaiseThumbnailFailed(new IFWThumbnailGenerationInfos()
        {
          ThumbnailSource = this.Source,
          ThumbnailHeight = this.ThumbnailHeight,
          ThumbnailWidth = this.ThumbnailWidth
        });
      }
    }
    #endregion
  }
}
