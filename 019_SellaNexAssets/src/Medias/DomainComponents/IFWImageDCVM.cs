/*
 * Keeps an image media view model's title, optional in-memory image buffer, pixel size and
 * thumbnail data in step with its source URI. When the base reports a new source through
 * HandleSourceChanged, the title is refilled from the source file name as an automatic change, the
 * image size is probed, and ThumbnailInvalidated is raised. Assigning ImageBuffer updates the base
 * file-existing status and state. A non-null buffer forces the nominal state and hides the URI
 * thumbnail. Title and ImageBuffer setters share one sequence: validate, store, handle, notify,
 * then raise a typed event carrying old and new values.
 */
using System;
using System.IO;
using System.Windows;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Contracts;
using SellaNex.Assets.DomainComponents;
using SellaNex.Assets.ExternalAssets.Export;
using SellaNex.Assets.Features.Contracts;
using SellaNex.Assets.Medias.Common;
using SellaNex.Assets.Medias.Contracts;
using SellaNex.Assets.States;
using SellaNex.Attributes;
using SellaNex.Common;
using SellaNex.Helpers;
using SellaNex.Interfaces;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;

namespace SellaNex.Assets.Medias.DomainComponents
{

  [IFWComposerAttribute(DisplayedName="Image", IsBrowsable=true)]
  [IFWDomainComponentDefinitionAttribute(DefaultContractType=typeof(IIFWImageContract), Name="Image")]
  public class IFWImageDCVM : IFWMediaVM, IIFWExportable, IIFWThumbnailable, IIFWImageContract, IIFWMediaContract, IIFWNamedContract, IIFWDataContract, IIFWIconable
  {

    public IFWImageDCVM()
    {
    }


    protected Stream m_refStream;

    /// <summary>
    /// Latches true on the first accepted title change made while m_bTitleUpdatedByUser is set.
    /// From then on, only user-flagged changes pass validation.
    /// </summary>
    protected bool m_bUserHasSetTitle;

    public string Title
    {
      get
      {
        return this.m_refTitle;
      }
      set
      {
        string refOldValue;
        // The old value is captured before the store so the handler and the event both receive the
        // previous and new titles.
        if (this.ValidateTitleChange((refOldValue = this.m_refTitle), value))
        {
          this.m_refTitle = value;
          this.HandleTitleChanged(refOldValue, this.m_refTitle);
          this.NotifyPropertyChanged("Title");
          this.RaiseTitleChanged(refOldValue, this.m_refTitle);
        }
        return;
      }
    }


    /// <summary>
    /// Placeholder title kept until a user edit or a differing automatic title replaces it.
    /// </summary>
    protected string m_refTitle = "FileName";

    /// <summary>
    /// True by default, so any outside assignment counts as a user edit. HandleSourceChanged clears
    /// it only around its own assignment.
    /// </summary>
    protected bool m_bTitleUpdatedByUser = true;

    protected virtual void HandleTitleChanged(string refOldValue, string refNewValue)
    {
      return;
    }


    /// <summary>
    /// Before any user title, a user change is always accepted, even to the same value, and it sets
    /// the latch. An automatic change is accepted only if the value differs. After the latch,
    /// automatic changes are refused. Example: the user sets "Cover", then the source becomes
    /// photos/beach.png; GetTitle yields "beach" with the flag false, so Title stays "Cover".
    /// </summary>
    protected virtual bool ValidateTitleChange(string refOldValue, string refRequestedValue)
    {
      if (!this.m_bUserHasSetTitle)
      {
        if (this.m_bTitleUpdatedByUser)
        {
          this.m_bUserHasSetTitle = true;

          return true;
        }
        return refOldValue != refRequestedValue;
      }
      if (this.m_bTitleUpdatedByUser)
      {

        return true;
      }
      return false;
    }


    public virtual IFWIcon Icon
    {
      get
      {
        return IFWMediaIcons.Image;
      }
    }


    public event IFWPropertyChangedEventHandler<byte[]> ImageBufferChanged;

    [IFWViewModelInterfacePropertyAttribute]
    public byte[] ImageBuffer
    {
      get
      {
        return this.m_refImageBuffer;
      }
      set
      {
        byte[] refOldValue;
        // Validation compares array references, so refilling the same array instance raises
        // nothing. A new array with equal bytes still counts as a change.
        if (this.ValidateImageBufferChange((refOldValue = this.m_refImageBuffer), value))
        {
          this.m_refImageBuffer = value;
          this.HandleImageBufferChanged(refOldValue, this.m_refImageBuffer);
          this.NotifyPropertyChanged("ImageBuffer");
          this.RaiseImageBufferChanged(refOldValue, this.m_refImageBuffer);
        }
        return;
      }
    }


    protected byte[] m_refImageBuffer;

    protected void RaiseImageBufferChanged(byte[] refOldValue, byte[] refNewValue)
    {
      if (this.ImageBufferChanged != null)
      {
        this.ImageBufferChanged(this, new IFWPropertyChangedEventArgs<byte[]>(refOldValue, refNewValue));
      }
      return;
    }


    protected virtual bool ValidateImageBufferChange(byte[] refOldValue, byte[] refRequestedValue)
    {
      return refOldValue != refRequestedValue;
    }


    protected virtual void HandleImageBufferChanged(byte[] refOldValue, byte[] refNewValue)
    {
      // A null buffer marks the media NonExistent and any other buffer marks it Existing, before
      // the base recomputes its state.
      base.FileExistingStatus = (refNewValue == null) ? IFWFileExistingStatus.NonExistent : IFWFileExistingStatus.Existing;
      base.UpdateState();
      return;
    }


    public int ImageWidth{get; protected set;}

    public int ImageHeight{get; protected set;}

    public override bool IsInCache
    {
      get
      {
        // Cache presence and the local path are both looked up by Source under the Image cache
        // type.
        return IFWImageCacheHelper.IsInCache(this.Source, ImageCacheType.Image);
      }
    }


    public override string LocalFilePath
    {
      get
      {
        return IFWImageCacheHelper.GetLocalFilePath(this.Source, ImageCacheType.Image);
      }
    }


    public event IFWPropertyChangedEventHandler<string> TitleChanged;


    protected void RaiseTitleChanged(string refOldValue, string refNewValue)
    {
      if (this.TitleChanged != null)
      {
        this.TitleChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
      }
      return;
    }


    [IFWViewModelInterfaceMethodAttribute(Description="Retrieve the default file name without extension")]
    public virtual string GetTitle()
    {
      // Returns the file name without extension, e.g. photos/beach.png gives "beach". A null
      // source or any exception while parsing the path gives an empty string.
      try
      {
        if (this.Source != null)
        {
          return Path.GetFileNameWithoutExtension(this.Source.OriginalString);
        }
      }
      catch (Exception)
      {
        return "";
      }
      return "";
    }


    [IFWViewModelInterfaceMethodAttribute(Description="Change content.")]
    [IFWComposerAttribute(DisplayedName="Change content", SubCategory="Content", Description="Replace current image with new content located at a specified URI.", Category="Image", Family=" ", IsBrowsable=true)]
    [IFWComposerAnimatedActionAttribute(ImpactedProperties=new string[] {"Source"})]
    public override void ChangeContent([IFWComposerAttribute(DisplayedName="URI")] [IFWViewModelInterfaceMethodArgumentAttribute(Description="URI")] Uri refContent)
    {
      base.ChangeContent(refContent);
      return;
    }


    protected override void HandleSourceChanged(Uri refOldValue, Uri refNewValue)
    {
      base.HandleSourceChanged(refOldValue, refNewValue);


      // Clearing the flag makes this assignment an automatic change, which a previous user title
      // will block. Restoring it afterwards keeps later outside assignments counted as user edits.
      this.m_bTitleUpdatedByUser = false;
      this.Title = GetTitle();

      this.m_bTitleUpdatedByUser = true;
      if (refNewValue != null)
      {
        try
        {
          Size imageSize = IFWMediaHelper.GetImageSizeFromUri(base.Source);


          // An empty size resets both dimensions to 0. Otherwise the cast truncates, so a width of
          // 640.7 becomes 640. If probing throws, the error is logged at high priority and the
          // earlier dimensions remain.
          if (!imageSize.IsEmpty)
          {
            this.ImageWidth = (int) imageSize.Width;
            this.ImageHeight = (int) imageSize.Height;
          }
          else
          {
            this.ImageWidth = 0;
            this.ImageHeight = 0;


          }
        }
        catch (Exception e)
        {
          IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, String.Concat("Error getting size for ", this.Source), e, SellaNex.ServicesLocator.Interfaces.Logger.IFWLogPriority.High);
        }
      }
      // Raised even when the new source is null, so listeners drop any thumbnail tied to the old
      // source.
      this.RaiseThumbnailInvalidated();
      return;
    }


    protected override IFWAbstractStateVM ComputeDesiredState()
    {
      IFWAbstractStateVM refDesiredState = base.ComputeDesiredState();


      // A loaded buffer overrides whatever state the base computed with the nominal state.
      if (this.ImageBuffer != null)
      {
        refDesiredState = new IFWNominalStateVM();
      }
      return refDesiredState;
    }


    public virtual Uri Thumbnail
    {
      get
      {
        // With no buffer, the source URI itself serves as the thumbnail. With a buffer there is no
        // URI to show, so null is returned.
        if (this.ImageBuffer == null)
        {
          return this.Source;
        }
        return null;
      }
    }


    public virtual bool IsThumbnailCreated
    {
      get
      {
        // Reports a thumbnail as ready exactly when Thumbnail returns the source. This setter and
        // the other thumbnail setters discard assigned values.
        return this.ImageBuffer == null;
      }
      set
      {
        return;
      }
    }


    public virtual bool IsThumbnailCreating
    {
      get
      {
        return false;
      }
      set
      {
        return;
      }
    }


    public virtual int ThumbnailWidth
    {
      get
      {
        // Thumbnail size mirrors the probed image size, including the 0 left after an empty probe.
        return this.ImageWidth;
      }
      set
      {
        return;
      }
    }


    public virtual int ThumbnailHeight
    {
      get
      {
        return this.ImageHeight;
      }
      set
      {
        return;
      }
    }


    public virtual event EventHandler<IFWThumbnailGenerationInfos> ThumbnailCreated;


    protected virtual void RaiseThumbnailCreated(IFWThumbnailGenerationInfos refArgument)
    {
      // Property change is notified before handlers run, so bindings re-read Thumbnail even if no
      // handler is attached.
      this.NotifyPropertyChanged("Thumbnail");
      if (this.ThumbnailCreated != null)
      {
        this.ThumbnailCreated(this, refArgument);
      }
      return;
    }


    public virtual event EventHandler<IFWThumbnailGenerationInfos> ThumbnailFailed;


    protected virtual void RaiseThumbnailFailed(IFWThumbnailGenerationInfos refArgument)
    {
      if (this.ThumbnailFailed != null)
      {
        this.ThumbnailFailed(this, refArgument);
      }
      return;
    }


    public event EventHandler ThumbnailInvalidated;


    protected void RaiseThumbnailInvalidated()
    {
      if (this.ThumbnailInvalidated != null)
      {
        // Handlers receive null instead of an EventArgs instance and must not dereference it.
        this.ThumbnailInvalidated(this, null);
      }
      return;
    }


    public virtual void CreateThumb()
    {
      return;
    }

  }


}
