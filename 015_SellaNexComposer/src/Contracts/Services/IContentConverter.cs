using System;

using SellaNex.Composer.Services;

namespace SellaNex.Composer.Contracts.Services {
	/// <summary>
	/// Service interface dedicated to a type of content convert
	/// </summary>
	public interface IContentConverter : IAsyncTask {
		/// <summary>
		/// Provides name of converted file.
		/// </summary>
		string ConvertedFile {
			get;
		}

		/// <summary>
		/// Tells wether output should overwrite source.
		/// </summary>
		bool Overwrite {
			get;
		}

		/// <summary>
		/// Launch content convert.
		/// </summary>
		/// <param name="strFilename">File source path.</param>
		/// <param name="destinationFolder">Folder that will receive the possible copy (Presentation resources folder).</param>
		void Convert(string strFilename, string destinationFolder);

		/// <summary>
		/// Tells if content converter can convert input file.
		/// </summary>
		/// <param name="strFilename">Path of input file.</param>
		/// <returns>True if converter can convert file.</returns>
		bool CanConvert(string strFilename);
	}
}
