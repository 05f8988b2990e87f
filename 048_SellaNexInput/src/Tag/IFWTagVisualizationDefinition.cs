/*
 * Decides which tags get a visualization and how it is laid out, and creates those visualizations.
 * Matches compares a tag's Schema, Series, ExtendedValue and Value with the definition, where each
 * field either accepts any value or must equal the tag's. Create enforces MaxCount through Count
 * and loads optional content from Source. It also copies the definition's four layout properties
 * into the new visualization wherever the visualization still holds the default. These properties
 * are shared with IFWTagVisualization through AddOwner, so both types use the same property
 * identity and default values.
 */
using System;
using System.Windows;

namespace SellaNex.Input.Tag
{
	public class IFWTagVisualizationDefinition : Freezable
	{
		/// <summary>
		/// Match criteria read by Matches, each tested with IsAny, IsSpecific and equality against
		/// the same field of TagData.
		/// </summary>
		public static readonly DependencyProperty SchemaProperty = DependencyProperty.Register("Schema", typeof(TagValue), typeof(IFWTagVisualizationDefinition), new FrameworkPropertyMetadata((TagValue)0L, FrameworkPropertyMetadataOptions.None));
		public static readonly DependencyProperty SeriesProperty = DependencyProperty.Register("Series", typeof(TagValue), typeof(IFWTagVisualizationDefinition), new FrameworkPropertyMetadata((TagValue)0L, FrameworkPropertyMetadataOptions.None));
		public static readonly DependencyProperty ExtendedValueProperty = DependencyProperty.Register("ExtendedValue", typeof(TagValue), typeof(IFWTagVisualizationDefinition), new FrameworkPropertyMetadata((TagValue)0L, FrameworkPropertyMetadataOptions.None));
		public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(TagValue), typeof(IFWTagVisualizationDefinition), new FrameworkPropertyMetadata((TagValue)"*", FrameworkPropertyMetadataOptions.None));

		public TagValue Schema
		{
			get
			{
				return (TagValue)GetValue(SchemaProperty);
			}
			set
			{
				SetValue(SchemaProperty, value);
			}
		}
		public TagValue Series
		{
			get
			{
				return (TagValue)GetValue(SeriesProperty);
			}
			set
			{
				SetValue(SeriesProperty, value);
			}
		}
		public TagValue ExtendedValue
		{
			get
			{
				return (TagValue)GetValue(ExtendedValueProperty);
			}
			set
			{
				SetValue(ExtendedValueProperty, value);
			}
		}
		public TagValue Value
		{
			get
			{
				return (TagValue)GetValue(ValueProperty);
			}
			set
			{
				SetValue(ValueProperty, value);
			}
		}

		/// <summary>
		/// ValidateSource runs on every assignment, and SetValue throws when it rejects the value.
		/// </summary>
		public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof(Uri), typeof(IFWTagVisualizationDefinition), new FrameworkPropertyMetadata(null), new ValidateValueCallback(ValidateSource));
		public Uri Source
		{
			get
			{
				return (Uri)GetValue(SourceProperty);
			}
			set
			{
				SetValue(SourceProperty, value);
			}
		}
		/// <summary>
		/// Accepts null, any relative Uri, and absolute Uris whose scheme is "markup"; any other
		/// absolute Uri, or a value that is not a Uri, is refused.
		/// </summary>
		private static bool ValidateSource(object refValue)
		{
			bool bResult = false;
			if (refValue == null)
			{
				bResult = true;
			}
			else
			{
				var refUri = refValue as Uri;
				if (refUri != null)
				{
					if (refUri.IsAbsoluteUri)
					{
						bResult = (refUri.Scheme == "markup");
					}
					else
					{
						bResult = true;
					}
				}
			}
			return bResult;
		}

		/// <summary>
		/// Upper bound on the visualizations Create produces; 0 means no limit.
		/// </summary>
		public static readonly DependencyProperty MaxCountProperty = DependencyProperty.Register("MaxCount", typeof(int), typeof(IFWTagVisualizationDefinition), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.None));
		public int MaxCount
		{
			get
			{
				return (int)GetValue(MaxCountProperty);
			}
			set
			{
				SetValue(MaxCountProperty, value);
			}
		}

		/// <summary>
		/// AddOwner reuses the visualization's properties, so defaults such as OffsetOrigin (0.5,
		/// 0.5) and UsesTagOrientation true are the same on both types.
		/// </summary>
		public static readonly DependencyProperty OffsetOriginProperty = IFWTagVisualization.OffsetOriginProperty.AddOwner(typeof(IFWTagVisualizationDefinition));
		public static readonly DependencyProperty CenterOffsetFromTagProperty = IFWTagVisualization.CenterOffsetFromTagProperty.AddOwner(typeof(IFWTagVisualizationDefinition));
		public static readonly DependencyProperty OrientationOffsetFromTagProperty = IFWTagVisualization.OrientationOffsetFromTagProperty.AddOwner(typeof(IFWTagVisualizationDefinition));
		public static readonly DependencyProperty UsesTagOrientationProperty = IFWTagVisualization.UsesTagOrientationProperty.AddOwner(typeof(IFWTagVisualizationDefinition));
		public Vector OffsetOrigin
		{
			get
			{
				return (Vector)GetValue(OffsetOriginProperty);
			}
			set
			{
				SetValue(OffsetOriginProperty, value);
			}
		}
		public Vector CenterOffsetFromTag
		{
			get
			{
				return (Vector)GetValue(CenterOffsetFromTagProperty);
			}
			set
			{
				SetValue(CenterOffsetFromTagProperty, value);
			}
		}
		public double OrientationOffsetFromTag
		{
			get
			{
				return (double)GetValue(OrientationOffsetFromTagProperty);
			}
			set
			{
				SetValue(OrientationOffsetFromTagProperty, value);
			}
		}
		public bool UsesTagOrientation
		{
			get
			{
				return (bool)GetValue(UsesTagOrientationProperty);
			}
			set
			{
				SetValue(UsesTagOrientationProperty, value);
			}
		}

		/// <summary>
		/// Number of visualizations Create has counted. It is raised before Source loads, so an
		/// attempt whose load fails still counts; besides Create, only code in this assembly can
		/// set it.
		/// </summary>
		protected int m_nCount = 0;
		public int Count
		{
			get
			{
				return m_nCount;
			}
			internal set
			{
				m_nCount = value;
			}
		}

		/// <summary>
		/// Returns false for TagData.None; otherwise each of the four fields must either accept any
		/// value or be specific and equal to the tag's field. Example: if every field but Series
		/// accepts any value, a definition with Series specific 5 matches any tag whose Series is
		/// 5.
		/// </summary>
		public bool Matches(TagData tag)
		{
			var bMatches = false;
			if (tag != TagData.None)
			{
				if ((Schema.IsAny) || (Schema.IsSpecific && (Schema == tag.Schema)))
				{
					if ((Series.IsAny) || (Series.IsSpecific && (Series == tag.Series)))
					{
						if ((ExtendedValue.IsAny) || (ExtendedValue.IsSpecific && (ExtendedValue == tag.ExtendedValue)))
						{
							if ((Value.IsAny) || (Value.IsSpecific && (Value == tag.Value)))
							{
								bMatches = true;
							}
						}
					}
				}
			}
			return bMatches;
		}
		
		public IFWTagVisualization Create(TagData tagData)
		{
			IFWTagVisualization refVisualization = null;
			// Example: with MaxCount 2 and Count 2 the request is refused and null is returned;
			// with MaxCount 0 it is never refused.
			if ((MaxCount != 0) && (MaxCount <= Count))
			{
				refVisualization = null;
			}
			else
			{
				++Count;

				if (Source == null)
				{
					// We have no content
					refVisualization = new IFWTagVisualization();
				}
				else
				{
					// We load the content from our definition.
					Object refContent = null;
					try
					{
						refContent = Application.LoadComponent(Source);
					}
					catch (Exception ex)
					{
                        System.Console.WriteLine(this.GetType() + " could not load Source " + Source + ": " + ex);
					}
					// A failed load leaves the content null, which is not an IFWTagVisualization,
					// so the result is an empty generic visualization.
					if (refContent is IFWTagVisualization)
					{
						// The visualization is the actual loaded object.
						refVisualization = refContent as IFWTagVisualization;
					}
					else
					{
						// The visualization is a generic control with loaded content.
						refVisualization = new IFWTagVisualization();
						refVisualization.Content = refContent;
					}
				}
			}

			if (refVisualization != null)
			{
				refVisualization.VisualizedTag = tagData;
				refVisualization.Definition = this;

				// Copies only properties still at their default on the visualization, so values
				// set in loaded markup or by a style win over the definition's. Each copy is a
				// local SetValue, which fires the visualization's change callbacks.
				OverrideDefaultPropertyValue(OffsetOriginProperty, IFWTagVisualization.OffsetOriginProperty, refVisualization);
				OverrideDefaultPropertyValue(CenterOffsetFromTagProperty, IFWTagVisualization.CenterOffsetFromTagProperty, refVisualization);
				OverrideDefaultPropertyValue(OrientationOffsetFromTagProperty, IFWTagVisualization.OrientationOffsetFromTagProperty, refVisualization);
				OverrideDefaultPropertyValue(UsesTagOrientationProperty, IFWTagVisualization.UsesTagOrientationProperty, refVisualization);
			}

			return refVisualization;
		}
		/// <summary>
		/// Required by Freezable so that cloning can create a fresh instance of this type.
		/// </summary>
		protected override Freezable CreateInstanceCore()
		{
			return new IFWTagVisualizationDefinition();
		}
		private void OverrideDefaultPropertyValue(DependencyProperty myProperty, DependencyProperty dependencyObjectProperty, DependencyObject dependencyObject)
		{
			if (DependencyPropertyHelper.GetValueSource(dependencyObject, dependencyObjectProperty).BaseValueSource == BaseValueSource.Default)
			{
				dependencyObject.SetValue(dependencyObjectProperty, GetValue(myProperty));
			}
		}
	}
}
