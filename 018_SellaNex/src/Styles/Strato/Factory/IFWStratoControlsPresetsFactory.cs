/*
 * Caches rendered Strato button and toggle-button presets in two static lists, keyed by
 * configuration. A lookup returns the first stored preset whose configuration AreIdentical reports
 * as matching the request. On a miss it first purges unreferenced presets from both lists, then
 * renders a new preset and stores it. A new preset starts with ReferencesCount 0, so the caller
 * must call AddReference on it before the next miss, or the next purge drops it.
 */
using System.Collections.Generic;
using System.Linq;
using SellaNex.Styles.Strato.Factory.Configurations;
using SellaNex.Styles.Strato.Factory.Presets;
using SellaNex.Styles.Strato.Factory.Renderers;

namespace SellaNex.Styles.Strato.Factory
{
	public class IFWStratoControlsPresetsFactory
	{
		/// <summary>
		/// Shared by every caller and only grown by the two Get methods; entries are dropped only
		/// by CleanUpUnusedPresets.
		/// </summary>
		protected static List<IFWStratoButtonPreset> s_lstStratoButtonPresets = new List<IFWStratoButtonPreset>();
		protected static List<IFWStratoToggleButtonPreset> s_lstStratoToggleButtonPresets = new List<IFWStratoToggleButtonPreset>();

		public static IFWStratoButtonPreset GetStratoButtonPreset(IFWStratoButtonConfiguration refConfiguration)
		{
			// The stored preset's configuration does the comparison, so its AreIdentical override
			// decides whether a match is found.
			var existingPreset = (from item in s_lstStratoButtonPresets where item.Configuration.AreIdentical(refConfiguration) select item).FirstOrDefault();
			if (existingPreset != null)
				return existingPreset;
			else
			{
				// The purge runs only on a cache miss, so a preset whose count has dropped to zero
				// can still be returned by a hit until the next miss.
				CleanUpUnusedPresets();
				var refPreset = IFWStratoButtonRenderer.Render(refConfiguration);
				s_lstStratoButtonPresets.Add(refPreset);
				return refPreset;
			}
		}

		public static IFWStratoToggleButtonPreset GetStratoToggleButtonPreset(IFWStratoToggleButtonConfiguration refConfiguration)
		{
			var existingPreset = (from item in s_lstStratoToggleButtonPresets where item.Configuration.AreIdentical(refConfiguration) select item).FirstOrDefault();
			if (existingPreset != null)
				return existingPreset;
			else
			{
				CleanUpUnusedPresets();
				var refPreset = IFWStratoToggleButtonRenderer.Render(refConfiguration);
				s_lstStratoToggleButtonPresets.Add(refPreset);
				return refPreset;
			}
		}

		/// <summary>
		/// Remove presets without any references
		/// </summary>
		private static void CleanUpUnusedPresets()
		{
			// The matches are copied with ToList first because removing items while the query
			// still enumerates the list would throw; counts at or below zero are treated as
			// unused.
			var lstStratoButtonPresetsToRemove = (from item in s_lstStratoButtonPresets where item.ReferencesCount <= 0 select item).ToList();
			foreach (var refPreset in lstStratoButtonPresetsToRemove)
				s_lstStratoButtonPresets.Remove(refPreset);

			var lstStratoToggleButtonPresetsToRemove = (from item in s_lstStratoToggleButtonPresets where item.ReferencesCount <= 0 select item).ToList();
			foreach (var refPreset in lstStratoToggleButtonPresetsToRemove)
				s_lstStratoToggleButtonPresets.Remove(refPreset);
		}
	}
}
