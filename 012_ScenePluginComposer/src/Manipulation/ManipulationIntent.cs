/*
 * Implementation of IManipulationIntent with no state of its own, used as a base class.
 */
using System.Windows;

namespace Scene.Plugin.Composer.Manipulation
{
	public class ManipulationIntent : IManipulationIntent
	{
       
		public ManipulationIntent()
		{

		}

	
	}
}
