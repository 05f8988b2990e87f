using System.Collections.Generic;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Common.Services.Optimizer {
	/// <summary>
	/// Runs resource and asset optimizers over a presentation and keeps statistics for a report.
	/// </summary>
	public interface IPresentationOptimizerService : IIFWService, IIFWServicesClient {
        /// <summary>
		/// Determines if service is enabled
		/// </summary>
		bool IsServiceActive {
			// When false, the service is not active.
			get;
			set;
        }

		/// <summary>
		/// Gets number by type of analyzed resources
		/// </summary>
		Dictionary<string,int> AnalyzedResourcesCount {
			// Counts keyed by resource type; AddAnalyzedResource feeds it.
			get;
		}

		/// <summary>
		/// Gets number by type of optimized medias
		/// </summary>
		Dictionary<string, int> OptimizedMediasCount {
			// Counts keyed by media type; AddOptimizedMedia feeds it.
			get;
		}

		/// <summary>
		/// Gets number by type of optimizable medias
		/// </summary>
		Dictionary<string,int> OptimizableMediasCount {
			// Counts of resources flagged as candidates to optimization, keyed by type.
			get;
        }

		/// <summary>
		/// Gets number by type of analyzed assets
		/// </summary>
		Dictionary<string, int> AnalyzedAssetsCount {
			// Counts keyed by asset type; AddAnalyzedAsset feeds it.
			get;
		}

		/// <summary>
		/// Gets total size of optimized files
		/// </summary>
		long TotalSizeOfOptimizedFiles {
			// Size of the optimized files, as a long so large totals do not overflow.
			get;
		}

        /// <summary>
        /// Gets generated files count
        /// </summary>
		int GeneratedFilesCount {
			// Number of files added through AddGeneratedFile.
			get;
		}

        /// <summary>
        /// Gets total size of generated files
        /// </summary>
		long TotalSizeOfGeneratedFiles {
			get;
		}
		
		/// <summary>
		/// Adds a resource optimizer
		/// </summary>
		/// <param name="optimizer">A resource optimizer</param>
		void AddResourceOptimizer(IResourceOptimizer optimizer);

        /// <summary>
		/// Adds an asset optimizer
		/// </summary>
		/// <param name="optimizer">An asset optimizer</param>
		void AddAssetOptimizer(IAssetOptimizer optimizer);
		
		/// <summary>
		/// Optimizes a presentation
		/// </summary>
		/// <param name="presentationModel">A presentation</param>
		void OptimizePresentation(PresentationModel presentationModel);

        /// <summary>
		/// Adds an analyzed resource to stats
		/// </summary>
		/// <param name="type">Resource type</param>
		/// <param name="candidateToOptimization">Determines if resource type is a candidate to optimization</param>
		void AddAnalyzedResource(string type, bool candidateToOptimization);

		/// <summary>
		/// Adds an optimized media to stats
		/// </summary>
		/// <param name="path">Media path</param>
		/// <param name="type">Media type</param>
		void AddOptimizedMedia(string path, string type);

		/// <summary>
		/// Adds an analyzed asset to stats
		/// </summary>
		/// <param name="type">Asset type</param>
		void AddAnalyzedAsset(string type);

        /// <summary>
        /// Adds a generated file to sstats
		/// </summary>
		/// <param name="path">Generated file path</param>
		void AddGeneratedFile(string path);

		/// <summary>
		/// Builds HTML report of optimization process
		/// </summary>
		/// <returns>HTML report</returns>
		string GetStatsReport();
	}
}
