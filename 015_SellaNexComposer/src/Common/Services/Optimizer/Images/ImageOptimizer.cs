/*
 * Collects, for each image resource, the sizes at which the composites that reference it display
 * it. Later it has the shared OptimizedImagesManager write resized copies of those images.
 * Optimize is called once per resource: it keeps only image-family resources, clears their old
 * alternates, walks the referencing composites in parallel and registers each sized request with
 * the manager singleton, keeping the returned bitmaps. FinalizeOptimization must follow all
 * Optimize calls; it starts generation into the generated-resources folder and then disposes the
 * kept bitmaps. GetWaitingStatus turns the optimizer service counters into a progress label.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Common.Helpers;
using SellaNex.Composer.Common.Services.Optimizer;
using SellaNex.Composer.Extensibility.Librairies;
using SellaNex.Controls.Helpers.Image;
using SellaNex.Helpers;
using SellaNex.IO;
using SellaNex.Maths;
using SellaNex.Presentation.Common;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Resources;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;

namespace SellaNex.Composer.Common.Services.Optimizer.Images
{
	public class ImageOptimizer : IResourceOptimizer, IIFWServicesClient
	{
		//--- Protected Members

		protected IResourceFamilyLibrary m_refResourceFamilyLibrary;
		/// <summary>
		/// Family of ".jpg" files; a resource's family must be this same object for the resource to
		/// be treated as an image.
		/// </summary>
		protected DesignResourceFamily   m_refImageResourceFamily;
		protected IPresentationOptimizerService m_refOptimizerService;
		/// <summary>
		/// Bitmaps handed out by the manager during Optimize; filled from parallel threads under a
		/// lock on the list itself and disposed in FinalizeOptimization.
		/// </summary>
		protected List< IFWBitmapImage > m_lstOptimizedImages = new List< IFWBitmapImage >();

		//--- Public Members

		public IIFWServicesLocator ServicesLocator { get; set; }
		/// <summary>
		/// When true, each requested width and height is doubled before the manager is asked for
		/// the bitmap.
		/// </summary>
		public bool DoubleSizeForRetina { get; set; }

		//--- Public Methods

		public void Optimize( ResourceModel resource, PresentationModel presentationModel )
		{
			// Only resources whose runtime data is a Uri are handled; anything else leaves the
			// resource untouched.
			var resourceUri = resource.RuntimeData as Uri;

			if( resourceUri == null )
				return;

			// Services are resolved on the first call and reused by later calls and by
			// GetWaitingStatus.
			if( m_refOptimizerService == null )
				m_refOptimizerService = ServicesLocator.Resolve< IPresentationOptimizerService >();

			if( m_refResourceFamilyLibrary == null )
			{
				m_refResourceFamilyLibrary = ServicesLocator.Resolve< IResourceFamilyLibrary >();
				m_refImageResourceFamily = ServicesLocator.Resolve< IResourceFamilyLibrary >().GetResourceFamilyByExtension( ".jpg" );
			}

			var d = m_refResourceFamilyLibrary.GetResourceFamilyForUri( resourceUri );
			
			// Reference comparison: resources in any other family return here, before their
			// alternate values are cleared.
			if( d != m_refImageResourceFamily )
				return;

			// Clear previous alternate values ( which are already optimized images )
			resource.ClearAlternateValue();

			var lstReferences = resource.GetCompositeReferencers();

			// Updated with Interlocked because the loop body runs on several threads; only whether
			// it ends above zero is reported.
			long bitmapCount = 0L;

			// Optimize references widths and heights
			Parallel.ForEach( lstReferences, ( compositeModel ) =>
			{
				var widthPropertyModel = compositeModel.Properties.FirstOrDefault( model => model.Type == PartEnumType.Attribute && model.Name == "Width" );
				var heightPropertyModel = compositeModel.Properties.FirstOrDefault( model => model.Type == PartEnumType.Attribute && model.Name == "Height" );

				// NaN means the property is absent; PositiveInfinity means it exists but its value
				// did not convert.
				double width = Double.NaN;
				double height = Double.NaN;

				if( widthPropertyModel != null && ! IFWMathHelper.TryConvertToDouble(widthPropertyModel.RuntimeData, out width, CultureInfo.InvariantCulture ) )
					width = Double.PositiveInfinity;

				if( heightPropertyModel != null && ! IFWMathHelper.TryConvertToDouble(heightPropertyModel.RuntimeData, out height, CultureInfo.InvariantCulture ) )
					height = Double.PositiveInfinity;

				// if the control doesn't have Widht and Height properties ( ImageControl Brush for example ), get 
				// the size from parent : ItemWidth and ItemHeight for Items collection

				if( !width.IsValidNumeric() && !height.IsValidNumeric() )
				{
					// The fallback applies only when the parent is a CollectionModel; ItemWidth
					// and ItemHeight are looked up as elements, not attributes.
					var collectionModel = compositeModel.ParentNode as CollectionModel;
					if( collectionModel != null )
					{
						var itemWidthPropertyModel = collectionModel.Properties.FirstOrDefault( model => model.Type == PartEnumType.Element && model.Name == "ItemWidth" );
						var itemHeightPropertyModel = collectionModel.Properties.FirstOrDefault( model => model.Type == PartEnumType.Element && model.Name == "ItemHeight" );

						if( itemWidthPropertyModel != null && !IFWMathHelper.TryConvertToDouble(itemWidthPropertyModel.RuntimeData, out width, CultureInfo.InvariantCulture ) )
							width = Double.PositiveInfinity;

						if( itemHeightPropertyModel != null && !IFWMathHelper.TryConvertToDouble(itemHeightPropertyModel.RuntimeData, out height, CultureInfo.InvariantCulture ) )
							height = Double.PositiveInfinity;
					}
				}

				// A request is made when at least one side is positive; e.g. Width "200" with no
				// Height gives width 200 and height NaN, and the manager receives both.
				if( width.IsPositiveNumeric() || height.IsPositiveNumeric() )
				{
					Interlocked.Increment(ref bitmapCount);

					if ( this.DoubleSizeForRetina )
					{
						// Doubling leaves NaN and infinity unchanged, so only a known side grows,
						// e.g. 200 becomes 400.
						width = 2 * width;
						height = 2 * height;
					}

					var optimizedImage = OptimizedImagesManager.OptimizedManagerInstance.GetBitmapImage( resourceUri, resource, width, height );
					lock ( m_lstOptimizedImages )
						m_lstOptimizedImages.Add( optimizedImage );
				}
			} );

			// Records that an image resource was analysed and whether at least one referencer
			// produced a sized request.
			m_refOptimizerService.AddAnalyzedResource("image", (Interlocked.Read(ref bitmapCount) > 0L));
		}

		public void FinalizeOptimization()
		{
			var generatedResourcesFolder = this.ServicesLocator.Resolve< IPresentationService >().PresentationFolders.GetAbsoluteGeneratedResourcesFolder();
			OptimizedImagesManager.OptimizedManagerInstance.GenerateOpitmizedImages( ServicesLocator, generatedResourcesFolder );

			// Dispose all images to force all memory to be freed off
			foreach( var optimizedImage in m_lstOptimizedImages )
				optimizedImage.Dispose();
			// Emptied so the next optimization run starts with no kept bitmaps.
			m_lstOptimizedImages.Clear();
		}


		public string GetWaitingStatus()
		{
			if (m_refOptimizerService == null)
				return null;

			int optimizedRessourceCount = 0;
			m_refOptimizerService.OptimizedMediasCount.TryGetValue("image", out optimizedRessourceCount);

			int optimizableRessourceCount = 0;
			m_refOptimizerService.OptimizableMediasCount.TryGetValue("image", out optimizableRessourceCount);
			// With no entry or zero, the divisor is 1; e.g. 3 optimized of 4 optimizable gives 75,
			// shown as "Images (75%)".
			optimizableRessourceCount = Math.Max(optimizableRessourceCount, 1); // For solving dividing by zero

			var percent = (int)(1.0 * optimizedRessourceCount / optimizableRessourceCount * 100.0);

			return "Images (" + percent + "%)";
		}
	}

}
