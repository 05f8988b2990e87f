/*
 * Tracks IFWDisposableObject instances once Initialize has subscribed to the static ReferenceAdded
 * and ReferenceRemoved events. Infos are kept in a dictionary keyed by ObjectUniqueId and mirrored
 * in an observable collection that the list control watches. The first reference to an object
 * creates its info, each add event pushes a tag and each remove event pops a matching one. When
 * the object's reference count reaches zero, the info is dropped from both stores. Optional
 * lower-cased filters on the type name limit which objects get an info at all.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using SellaNex.SystemCore;
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Presentation.Common.Debug
{
	/// <summary>
	/// Listens to references being added to and removed from <see cref="IFWDisposableObject"/> objects.
	/// </summary>
	public static class TagReferencableInstancesListener
	{
		#region Properties.

		public static Boolean IsListening { get; private set; }
		public static Dictionary<long, TagReferencableInstanceInfo> ReferencablesToInfos { get; private set; }
		public static IFWObservableCollectionEx<TagReferencableInstanceInfo> Instances { get; private set; }
		/// <summary>
		/// Null means no filtering; only Initialize sets it, and only when it is given a list.
		/// </summary>
		public static List<string> Filters { get; private set; }

		#endregion Properties.


		#region Methods.

		static TagReferencableInstancesListener()
		{
			IsListening = false;
			ReferencablesToInfos = new Dictionary<long, TagReferencableInstanceInfo>();
			Instances = new IFWObservableCollectionEx<TagReferencableInstanceInfo>();
		}

		/// <summary>
		/// Initialize the disposable objects listener.
		/// </summary>
		public static void Initialize(List<string> lstFilters = null)
		{
			// Passing null keeps any filters set by an earlier call.
			if (lstFilters != null)
			{
				Filters = lstFilters.Select(item => item.ToLower()).ToList();
			}

			IsListening = true;

			IFWDisposableObject.ReferenceAdded += OnDisposableObjectReferenceAdded;
			IFWDisposableObject.ReferenceRemoved += OnDisposableObjectReferenceRemoved;
		}

		private static void OnDisposableObjectReferenceAdded(object refSender, IFWDisposableReferencingEventArgs refEventArgs)
		{
			IFWDisposableObject refObjectAdded = refEventArgs.Disposable;

			// The object's unique id, not its hash code, keys the dictionary, so each object has
			// at most one info.
			Int64 iObjectUniqueId = refObjectAdded.ObjectUniqueId;
			TagReferencableInstanceInfo refInstance = null;

			// Only open informations of non such objects.
			if(!ReferencablesToInfos.ContainsKey(iObjectUniqueId))
			{
				// Check the type against filters.
				string strObjectType = refObjectAdded.GetType().ToString().ToLower();
				// Matches against the full type name, lower-cased, and tracks the object if any
				// filter is a substring of it. For example, filter "viewmodel" accepts
				// "App.UI.MainViewModel" but rejects "App.Data.Repo". A rejected object gets no
				// info, and its later removals are ignored because its id is never stored.
				if (Filters != null)
				{
					var strFilter = (from item in Filters where strObjectType.Contains(item) select item).FirstOrDefault();
					if (strFilter == null)
					{
						return;
					}
				}


				// Create the infos and store it in the dictionnary.
				refInstance = new TagReferencableInstanceInfo(refObjectAdded);
				ReferencablesToInfos[iObjectUniqueId] = refInstance;
				// Gives a debug-aware object a link back to its info; the removal handler clears
				// that link when the info is dropped.
				if (refObjectAdded is IDebugReferencableInstance)
				{
					(refObjectAdded as IDebugReferencableInstance).ReferenceInfos = refInstance;
				}
				// Adding here raises ItemAdded, which the list control applies on its own
				// dispatcher.
				Instances.Add(refInstance);
			}
			else
			{
				refInstance = ReferencablesToInfos[iObjectUniqueId];
			}

			// The count is copied from the object instead of incremented, so it always matches the
			// object's own count. A null tag is recorded as "<UNTAGGED>", the same placeholder the
			// removal handler uses, so untagged references pair up.
			refInstance.ReferencesCount = refObjectAdded.ReferencesCount;
			refInstance.ReferenceTags.Add(refEventArgs.Tag != null ? refEventArgs.Tag : "<UNTAGGED>");
		}

		private static void OnDisposableObjectReferenceRemoved(object refSender, IFWDisposableReferencingEventArgs refEventArgs)
		{
			IFWDisposableObject refObjectRemoved = refEventArgs.Disposable;

			Int64 iObjectUniqueId = refObjectRemoved.ObjectUniqueId;
			if (ReferencablesToInfos.ContainsKey(iObjectUniqueId))
			{
				// Get the info.
				TagReferencableInstanceInfo refInstance = ReferencablesToInfos[iObjectUniqueId];
				refInstance.ReferencesCount = refObjectRemoved.ReferencesCount;

				String strReferenceTag = refEventArgs.Tag != null ? refEventArgs.Tag : "<UNTAGGED>";
				// A tag with no matching entry is reported through the clipboard and a message
				// box. The count is still refreshed, and the info can still be dropped below.
				if (refInstance.ReferenceTags.Contains(strReferenceTag))
				{
					refInstance.ReferenceTags.Remove(strReferenceTag);
				}
				else
				{
					string strText = "Unmatching unreferenced tag '" + strReferenceTag + "' for type '" + refInstance.ClassName + "'.";
					Clipboard.SetText(strText);
					MessageBox.Show(strText + "\n Paste this to a dev.");
				}


				// Any tags still listed stay with the dropped info.
				if (refObjectRemoved.ReferencesCount == 0)
				{
					ReferencablesToInfos.Remove(iObjectUniqueId);
					if (refObjectRemoved is IDebugReferencableInstance)
					{
						(refObjectRemoved as IDebugReferencableInstance).ReferenceInfos = null;
					}
					Instances.Remove(refInstance);
				}
			}
		}

		/// <summary>
		/// Builds a new list on every call from the tracked infos whose object is a T, each paired
		/// with that object.
		/// </summary>
		public static List<KeyValuePair<IFWDisposableObject, IReferencableInstanceInfo>> GetReferencedItem<T>()
		{
			if (ReferencablesToInfos != null)
			{
				var refReferencedItem = from item in ReferencablesToInfos where item.Value.DisposableObject is T select new KeyValuePair<IFWDisposableObject, IReferencableInstanceInfo>(item.Value.DisposableObject as IFWDisposableObject,item.Value);
				return refReferencedItem.ToList();

			}
			return null;
		}

		#endregion Methods.
	}
}
