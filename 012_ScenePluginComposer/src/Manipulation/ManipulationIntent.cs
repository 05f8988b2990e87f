using System.Windows;
using CALTATIX.TouchExtensions.Manipulation;

namespace Scene.Plugin.Composer.Manipulation
{
	/// <summary>
	/// Common base type that lets concrete intents be passed wherever an IManipulationIntent is
	/// expected.
	/// </summary>
	public class ManipulationIntent : IManipulationIntent
	{
       
		public ManipulationIntent()
		{

		}

	
	}
}
