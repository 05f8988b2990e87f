/*
 * Surface scroll bar whose only change is a default style key pointing at its own type; its
 * template is expected to supply a PART_Track Track.
 */
using System;
using System.Windows;
using Microsoft.Surface.Presentation.Controls.Primitives;

namespace SellaNex.Controls.Common.Primitives
{	
	[TemplatePart(Name = "PART_Track", Type = typeof(System.Windows.Controls.Primitives.Track))]
	public class IFWScrollBar : SurfaceScrollBar
	{
		#region Constructor

		static IFWScrollBar()
		{
			var type = typeof(IFWScrollBar);
			DefaultStyleKeyProperty.OverrideMetadata(type, new FrameworkPropertyMetadata(type));
		}

	    #endregion
	}
}
