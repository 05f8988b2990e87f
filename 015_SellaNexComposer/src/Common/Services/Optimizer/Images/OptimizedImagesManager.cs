/*
 * Process-wide image manager that turns the sized requests gathered by ImageOptimizer into resized
 * files on disk and links them back to their resources. GetBitmapImage keeps one image source per
 * local path and remembers the first resource seen for it. GenerateOpitmizedImages later walks all
 * sources in parallel, reusing output or session-temp files when present and otherwise asking the
 * base class for a decoded bitmap through RequestBitmap. Each finished file goes through
 * AddAlternateSource, which attaches it to the resource as an alternate value. RequestBitmap works
 * only while generation has requests enabled, and throttles on an estimated decoded-memory total
 * shared across threads.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Common.Helpers;
using SellaNex.Composer.Common.Services.Optimizer;
using SellaNex.Controls.Helpers.Image;
using SellaNex.Helpers;
using SellaNex.IO;
using SellaNex.Presentation.Common;
using SellaNex.Presentation.Model.Resources;
using SellaNex.Presentation.Model.Uris;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;

namespace SellaNex.Composer.Common.Services.Optimizer.Images
{
	public class OptimizedImagesManager : IFWImagesManager
	{
		/// <summary>
		/// 200 × 1024 × 1024 bytes; while the estimated total is above this, a new request waits
		/// before being admitted.
		/// </summary>
		private const  long LimitMemoryUsage = 209715200;
		private const  long LimitParallelRequest = 20;
		private static OptimizedImagesManager _instance;
		
		//--- Protected Members

		protected bool	m_bEnableRequest = false;
		/// <summary>
		/// Incremented in RequestBitmap and decremented in each finalizer; GenerateOpitmizedImages
		/// polls it until it reaches zero.
		/// </summary>
		protected long	m_nRequestPendingCount = 0;
		/// <summary>
		/// Running estimate of decoded bytes, width × width × 4 added per request and subtracted
		/// again by its finalizer.
		/// </summary>
		protected long	m_nCurrentUsedMemory = 0;
		/// <summary>
		/// Resource that should receive each source's generated file; an entry is removed once its
		/// alternate is attached.
		/// </summary>
		protected ConcurrentDictionary<IFWImageSource, ResourceModel> m_refResourceModelBySource = new ConcurrentDictionary<IFWImageSource, ResourceModel>();
		protected object m_refLock = new object();
		private IIFWServicesLocator	m_refServiceLocator;
		protected bool m_bGCCollectRequired = false;

		//--- Public Methods
		public static OptimizedImagesManager OptimizedManagerInstance
		{
			get
			{
				// Created lazily on first access, without a lock.
				if ( _instance == null )
					_instance = new OptimizedImagesManager();
				return _instance;
			}
		}

		public IFWBitmapImage GetBitmapImage( Uri imageUri, ResourceModel resourceModel, double desiredRenderWidth, double desiredRenderHeight )
		{
			// Keyed on the local path so every reference to the same file shares one source.
			IFWImageSource imageSource = m_refUsedImages.GetOrAdd( imageUri.LocalPath, (uri) => new OptimizedImageSource( imageUri ) );
			// If the source is already mapped, the resource registered first is kept.
			m_refResourceModelBySource.GetOrAdd( imageSource, resourceModel );

			return imageSource.InitializeBitmapImage( desiredRenderWidth, desiredRenderHeight );
		}

		public override void RemoveImage(Uri uri)
		{
			IFWImageSource imageSource;
			if ( m_refUsedImages.TryGetValue(uri.LocalPath, out imageSource) )
			{
				ResourceModel resource;
				// The resource mapping is dropped before the base class removes the image itself.
				m_refResourceModelBySource.TryRemove( imageSource, out resource );
			}

			base.RemoveImage(uri);
		}

		public void GenerateOpitmizedImages( IIFWServicesLocator refServicesLocator, string optimizedImagesFolder )
		{
			m_bEnableRequest = true;
			m_refServiceLocator = refServicesLocator;

			// The memory estimate restarts at zero for each generation run.
			m_nCurrentUsedMemory = 0;

			var listImages = m_refUsedImages.Values.ToList();
			Parallel.ForEach( listImages, imageSource =>
			{
				IFWImageResolution resolution;
				int decodePixelWidth;
				int decodePixelHeight;
				imageSource.GetUsedResolution( out resolution, out decodePixelWidth, out decodePixelHeight );

				// Sources whose used resolution is Custom produce no file.
				if( resolution == IFWImageResolution.Custom )
					return;

				var originalFileInfo = new FileInfo(imageSource.Uri.LocalPath);
				// The name hashes file name, write time, length and decode width, so a changed
				// source file or a new width yields a new name, while an unchanged one maps to an
				// existing file.
				string outputFilename = IFWHashHelper.GetHash(originalFileInfo.Name + originalFileInfo.LastWriteTimeUtc + originalFileInfo.Length + decodePixelWidth);

				var isPngFile = false;
				// The comparison is exact, so every other extension, ".PNG" included, is written
				// as JPEG.
				if (originalFileInfo.Extension == ".png")
				{
					outputFilename += ".png";
					isPngFile = true;
				}
				else
				{
					outputFilename += ".jpg";
				}

				string outputFile = Path.Combine(optimizedImagesFolder, outputFilename );

				// A file already in the output folder is reused without decoding.
				if( File.Exists(outputFile) )
				{
					AddAlternateSource( imageSource, outputFile );
					return;
				}

				var sessionTempFolder = IFWFileHelper.GetSessionTempDirectory("OptimizedImages");
				if( !Directory.Exists(sessionTempFolder) )
					Directory.CreateDirectory(sessionTempFolder);

				string tempOutputFile = Path.Combine(sessionTempFolder, outputFilename);

				// A file produced earlier in this session is copied instead of regenerated.
				if (File.Exists(tempOutputFile))
				{
					File.Copy(tempOutputFile, outputFile, true);
					AddAlternateSource(imageSource, outputFile);
					return;
				}

				var requestedSource = imageSource;
				// The negative of what RequestBitmap adds; e.g. decode width 1000 gives
				// -4,000,000, returned in the finalizer.
				long estimatedMemoryUsage = -1 * decodePixelWidth * decodePixelWidth * 4;
				RequestBitmapFinalizer finalize = ( bitmap, imageResolution ) =>
				{
					try
					{
						if ( bitmap != null )
						{
							BitmapFrame bitmapFrame = BitmapFrame.Create( bitmap );
							if (isPngFile)
							{
								IFWScreenshotMaker.SaveBitmapFrameAsPNG(bitmapFrame, tempOutputFile);
							}
							else
							{
								IFWScreenshotMaker.SaveBitmapFrameAsJPEG(bitmapFrame, tempOutputFile, 100);
							}

							// Saving to the temp folder first lets the temp copy serve the cache
							// check above on later runs in the same session.
							File.Copy( tempOutputFile, outputFile, true );
							AddAlternateSource( requestedSource, outputFile );


							if ( m_refServiceLocator.HasService<IPresentationOptimizerService>() )
							{
								m_refServiceLocator.Resolve<IPresentationOptimizerService>().AddGeneratedFile(outputFile);
							}
						}
					}
					catch ( Exception e )
					{
						// Save failures are logged and the finally block still runs.
						IFWLoggerHelper.WriteErrorEntry(null, "Error while saving optimized image.", e, IFWLogPriority.High);
					}
					finally
					{
						// Runs even for a null bitmap or a failure, so the wait loop below can end
						// and the memory estimate is released.
						Interlocked.Decrement(ref m_nRequestPendingCount);
						Interlocked.Add(ref m_nCurrentUsedMemory, estimatedMemoryUsage);
					}
				};

				RequestBitmap( imageSource, finalize, resolution, decodePixelWidth );
			} );

			// Wait for process
			while( Interlocked.Read(ref m_nRequestPendingCount) > 0 )
				Thread.Sleep(250);

			// From here RequestBitmap returns null until the next generation run.
			m_bEnableRequest = false;
		}

		protected void AddAlternateSource( IFWImageSource source, String alternateFilePath )
		{
			ResourceModel resource;
			// TryRemove lets only the first file attached for a source reach its resource; later
			// calls find no mapping and do nothing.
			if( m_refResourceModelBySource.TryRemove( source, out resource ) )
			{
                FileInfo fileInfo = new FileInfo(alternateFilePath);
                Uri alternateFileUri = new Uri(alternateFilePath);
				var refPresentationService = resource.ServicesLocator.Resolve<IPresentationService>();
				var relativeImagePath = refPresentationService.PresentationFolders.GetRelativePathToData(alternateFileUri);

                var imageSize = Size.Empty;
                try
                {
                    // If the size cannot be read, it stays Empty and is stored as 0 × 0.
                    imageSize = IFWMediaHelper.GetImageSizeFromUri(alternateFileUri);
                }
                catch (Exception)
                {}

                resource.AddAlternateValue(new ResourceAlternateValueModel()
                {
                    Value = new DataUriValueModel {DataRelativePath = relativeImagePath},
                    Length = fileInfo.Length,
                    LastModificationDate = fileInfo.LastWriteTimeUtc,
                    Width = (imageSize.IsEmpty)? 0 : (int) imageSize.Width,
                    Height = (imageSize.IsEmpty) ? 0 : (int)imageSize.Height
                });

				// Uses the locator stored by GenerateOpitmizedImages, not the resource's own.
				if( m_refServiceLocator.HasService<IPresentationOptimizerService>() )
				{
					m_refServiceLocator.Resolve<IPresentationOptimizerService>().AddOptimizedMedia(alternateFilePath, "image");
				}
			}
		}

		public override CancellationTokenSource RequestBitmap( IFWImageSource source, RequestBitmapFinalizer finalizerDelegate, IFWImageResolution resolution, int decodePixelWidth = 0, bool bForceRefresh = false)
		{
			// Outside a generation run no request is made and no counters change.
			if ( ! m_bEnableRequest )
				return null;

			// Memory management ( 200 Mo )
			lock (m_refLock)
			{
				// Wait memory release by GC if necessary
				if (Interlocked.Read(ref m_nCurrentUsedMemory) > LimitMemoryUsage)
				{
					// Wait for garbage release ( ~70 Mo ) 
					const long nLimit = LimitMemoryUsage / 3;
					while (Interlocked.Read(ref m_nCurrentUsedMemory) > nLimit);

					// Maybe needed ( request during gc collect necessary )
					GC.Collect();
					// Reached only after spinning until the estimate drops below a third of the
					// limit (69,905,066 bytes); collect, wait for finalizers, then collect again
					// so objects released by finalizers are reclaimed too.
					GC.WaitForPendingFinalizers();
					GC.Collect();
				}

				// Assumes a square 4-byte-per-pixel bitmap of the decode width; e.g. 2000 adds
				// 16,000,000 bytes, all under the lock so the check and the add are not
				// interleaved.
				long requestSizeInBytes = decodePixelWidth * decodePixelWidth * 4;
				Interlocked.Add(ref m_nCurrentUsedMemory, requestSizeInBytes);
			}
			
			// Counted before handing off, so the finalizer's decrement is matched.
			Interlocked.Increment( ref m_nRequestPendingCount );

			// Force refresh is always passed as false, whatever the caller gave.
			return base.RequestBitmap( source, finalizerDelegate, resolution, decodePixelWidth, false );
		}
		
	}

	class OptimizedImageSource : IFWImageSource
	{
		public OptimizedImageSource( Uri imageUri ) : base( imageUri ) {}

		/// <summary>
		/// Routes every optimized source's requests through the shared manager singleton.
		/// </summary>
		protected override IFWImagesManager ImagesManager { get { return OptimizedImagesManager.OptimizedManagerInstance; } }
	}
}
