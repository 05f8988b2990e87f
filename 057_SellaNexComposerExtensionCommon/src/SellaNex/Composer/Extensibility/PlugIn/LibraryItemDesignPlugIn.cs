/*
 * Exported through MEF as a design parts library plug-in and tagged for the HTML and .NET
 * perspectives. It only supplies fixed name, description and author strings over
 * DesignPartsLibraryPlugIn.
 */
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.MVVM.ViewModel;
using System.ComponentModel.Composition;

namespace SellaNex.Composer.Extensibility.PlugIn
{
	[Export(typeof(IDesignPartsLibraryPlugIn))]
	[AssociatedPerspective(Perspective = "HTML")]
	[AssociatedPerspective(Perspective = ".NET")]
	public class LibraryItemDesignPlugIn : DesignPartsLibraryPlugIn
	{
		public override string Name
		{
			get
			{
				return "Local weather attachement for Design";
			}
		}

		public override string Description
		{
			get
			{
				return "Plugin for attachements on Local weather";
			}
		}

		public override string Author
		{
			get
			{
				return "TelveFen Composer Team";
			}
		}
	}
}
