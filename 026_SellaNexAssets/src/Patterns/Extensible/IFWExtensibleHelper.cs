using SellaNex.Assets.Contracts;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SellaNex.Assets.Patterns.Extensible
{
	/// <summary>
	/// Helper class for IIFWExtensible 
	/// </summary>
	public static class IFWExtensibleHelper
	{
		/// <summary>
		/// Gets a list containing all extensions of a specific type which are attached to a IIFWExtensible object.
		/// </summary>
		/// <typeparam name="T">The type of the extensions to retrieve.</typeparam>
		/// <param name="refExtensible">The extensible object.</param>
		/// <param name="bIncludeSubClasses">Whether to include classes deriving from the extension type.</param>
		/// <returns>The list of extensions which are of the given type.</returns>
		public static List<T> GetExtensions<T>(IIFWExtensible refExtensible, bool bIncludeSubClasses = true) where T : class
		{
			// A null extensible returns null rather than an empty list, so callers must check for
			// both.
			if (refExtensible == null)
			{
				return null;
			}

			try
			{
				List<T> result = new List<T>();

				var lstExtensions = refExtensible.Extensions;
				if (lstExtensions != null)
				{
					// Iterates over a snapshot, so the collection can change during the loop
					// without breaking enumeration.
					var lstExtensionsCopy = lstExtensions.ToList();
					foreach (IIFWExtension extension in lstExtensionsCopy)
					{
						if (extension != null)
						{
							// With subclasses, any type inheriting from T matches; without them,
							// only the exact runtime type T does.
							if ((bIncludeSubClasses && IFWTypeHelper.IsInheritingType(extension.GetType(), typeof(T))) || (!bIncludeSubClasses && extension.GetType() == typeof(T)))
							{
								// The cast cannot give null here, because the type test above has
								// already matched T.
								result.Add(extension as T);
							}
						}
					}
				}

				return result;
			}
			catch (Exception)
			{
				// Any failure during the scan returns null instead of a partial list.
				return null;
			}
		}

		/// <summary>
		/// Gets a list containing all extensions created by a specific extender attached to a IIFWExtensible object.
		/// </summary>
		/// <param name="refExtensible">The extensible object.</param>
		/// <param name="refExtender">The extender.</param>
		/// <returns>The list of extensions created by the given extender.</returns>
		public static List<IIFWExtension> GetExtensions(IIFWExtensible refExtensible, IIFWExtender refExtender)
		{
			if (refExtensible == null)
			{
				return null;
			}

			try
			{
				List<IIFWExtension> result = new List<IIFWExtension>();
				var lstExtensions = refExtensible.Extensions;
				if (lstExtensions != null)
				{
					// Reads Extensions a second time rather than using lstExtensions.
					var lstExtensionsCopy = refExtensible.Extensions.ToList();
					foreach (IIFWExtension extension in lstExtensionsCopy)
					{
						// Compares by reference; a null extender selects the extensions that have
						// no extender.
						if (extension.Extender == refExtender)
						{
							result.Add(extension);
						}
					}
				}

				return result;
			}
			catch (Exception)
			{
				return null;
			}
		}
	}
}
