using System;
using System.Collections.Generic;
using System.IO;
using SellaNex.Helpers;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Assets.ExternalAssets.Protocols.Excel
{
	/// <summary>
	/// Cache XLSX. Singleton.
	/// </summary>
	internal class IFWExternalAssetExcelCache : IDisposable
	{
		#region  Variables Membres
		/// <summary>
		/// Keyed by the normalized path with the default string comparer, so two paths differing
		/// only in letter case become two separate entries.
		/// </summary>
		private readonly Dictionary<string, ExcelFile> excelFiles;
		#endregion
		
		#region  Constructeurs - Destructeur
		/// <summary>
		/// Private, so GetCache is the only way to obtain the instance.
		/// </summary>
		private IFWExternalAssetExcelCache()
		{
			excelFiles = new Dictionary<string, ExcelFile>();
		}
		#endregion

		#region Public Methods

		/// <summary>
		/// Retourne l'instance unique du cache
		/// </summary>
		public static IFWExternalAssetExcelCache GetCache()
		{
			// ReSharper disable ConvertIfStatementToConditionalTernaryExpression
			if (instance == null)
				// ReSharper restore ConvertIfStatementToConditionalTernaryExpression
			{
				// Built on the first call; every later call returns this same object until the
				// static field is reset.
				instance = new IFWExternalAssetExcelCache();
			}

			return instance;
		}
		/// <summary>
		/// Libération des ressources externes utilisées par l'objet courant.
		/// </summary>
		public void Dispose()
		{
			// Each ExcelFile.Dispose writes out a pending delayed save and releases its watcher
			// before the dictionary is emptied.
			foreach (ExcelFile file in excelFiles.Values)
				file.Dispose();

			excelFiles.Clear();
		}

		/// <summary>
		/// Lit le contenu du fichier excel spécifié
		/// </summary>
		public ExcelFile Read(IIFWServicesLocator refServicesLocator, string strExcelPath)
		{
			strExcelPath = Normalize(strExcelPath);
			if (excelFiles.ContainsKey(strExcelPath))
			{
				IFWLoggerHelper.WriteGeneralEntry(null, strExcelPath + " is in cache");

				// Check if the file has been changed before returning it
				FileInfo file = new FileInfo(strExcelPath);
				ExcelFile excelFile = excelFiles[strExcelPath];
				// Example: the entry recorded 10:00:00 and the file now shows 10:05:00, so the
				// workbook is reloaded; if that reload fails, the same object is still returned
				// with its previous or backup workbook.
				if (excelFile.LastModificationDate < file.LastWriteTime)
				{
					IFWLoggerHelper.WriteGeneralEntry(null, strExcelPath + " has changed, reload it...");

					excelFile.Read();
				}

				return excelFile;
			}
			else
			{
				IFWLoggerHelper.WriteGeneralEntry(null, strExcelPath + " is not in cache, reading it...");

				// The constructor loads the workbook and subscribes to the file watcher before the
				// entry is stored.
				ExcelFile file = new ExcelFile(refServicesLocator, strExcelPath);
				excelFiles[strExcelPath] = file;

				return file;
			}
		}

		public void Save(string strExcelPath)
		{
			strExcelPath = Normalize(strExcelPath);
			if (excelFiles.ContainsKey(strExcelPath))
			{
				ExcelFile excelFile = excelFiles[strExcelPath];
				// Set before saving so the watcher tick caused by this write finds the flag, skips
				// the reload and clears it.
				excelFile.IgnoreUpdate = true;
				excelFile.Save();
			}
			else
			{
				// An unknown path is only logged; nothing is thrown and nothing is written.
				IFWLoggerHelper.WriteErrorEntry(null, "Unable to save " + strExcelPath + " : unknown excel file!");
			}
		}

		/// <summary>
		/// Retire le fichier excel spécifié du cache
		/// </summary>
		public void Remove(string strExcelPath)
		{
			strExcelPath = Normalize(strExcelPath);
			if (excelFiles.ContainsKey(strExcelPath))
			{
				IFWLoggerHelper.WriteGeneralEntry(null, "Removing " + strExcelPath + " from cache");
				excelFiles[strExcelPath].Dispose();
				if (excelFiles.ContainsKey ( strExcelPath ) )
					excelFiles.Remove(strExcelPath);
			}
		}

		#endregion

		#region Private Methods

		private static string Normalize(string strExcelPath)
		{
			try
			{
				return new Uri(strExcelPath).LocalPath;
			}
			catch (Exception e)
			{
				IFWLoggerHelper.WriteErrorEntry(null, "Invalid excel path : " + strExcelPath, e);

				return strExcelPath;
			}
		}

		#endregion

		private static IFWExternalAssetExcelCache instance;
	}
}
