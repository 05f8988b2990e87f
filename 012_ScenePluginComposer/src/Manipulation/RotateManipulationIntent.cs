/*
 * Holds a rotation gesture's start and current pointer positions, plus an accumulated angle offset
 * that starts as null until something sets it.
 */
using System.Windows;
using System.Windows.Controls;

namespace Scene.Plugin.Composer.Manipulation
{
	public class RotateManipulationIntent : ManipulationIntent
	{       
        public Point StartRotationPosition { get; set; }
        public Point CurrentRotationPosition { get; set; }
        public double? CumulatedAngleOffset { get; set; }
	    
        public RotateManipulationIntent()
		{
            this.CumulatedAngleOffset = null;
		}
	}
}
