using System;
using System.Windows;
using System.Windows.Input;

namespace SellaNex.MGRE.Gestures
{
    /// <summary>
    /// Represents a specification of a MultitouchGestureSymbol.
    /// </summary>
    public class MultitouchGestureSymbol : MultitouchGesture
    {
        #region Private members
        const MultitouchGestureName AnySymbolGestureSpecification = MultitouchGestureName.Any;
        #endregion
        
        #region Public interface

        /// <summary>
        /// Constructs an instance of a MultitouchGestureSymbol
        /// </summary>
        public MultitouchGestureSymbol()
        {
            // Value is written into the XML as is; 0.8 means 80% confidence.
            ConfidenceLevel = 0.8; // Only display gestures result above 80%
        }

        /// <summary>
        /// USE IN THE DESIGNER. Set a percentage of recognition confidence for the symbol matching.
        /// </summary>
        public double ConfidenceLevel
        {
            get;
            set;
        }

        /// <summary>
        /// Creates an XML specification of the instance it is called from.
        /// </summary>
        /// <returns>A XML description of this class</returns>
        public override string GetXMLGestureSpecification()
        {
            string gestureXML;
            gestureXML = "<Symbol>" +
                         "<Name Value=\"" + GestureName + "\" />" + 
                         "<ConfidenceLevel Value=\"" + ConfidenceLevel.ToString(System.Globalization.NumberFormatInfo.InvariantInfo) + "\" />" + 
                         "</Symbol>";
            return gestureXML;
        }


        /// <summary>
        /// Check if the evaluating parameters are satisfied to have a match for a gesture.
        /// </summary>
        /// <param name="targetElement">An instance of the gesture recognizer that handle this gesture.</param>
        /// <param name="inputEventArgs">Represents an instance of a MultitouchGestureEventArgs evaluated.</param>
        /// <returns>True if gesture has been recognized false otherwise.</returns>
        public override bool Matches(object targetElement, InputEventArgs inputEventArgs)
        {
            bool bGestureMatched = false;
            if (inputEventArgs as MultitouchGestureEventArgs != null)
            {
                MultitouchGestureEventArgs multitouchConfiguration = inputEventArgs as MultitouchGestureEventArgs;
                if (multitouchConfiguration.EventType == MultitouchGestureEventType.MT_Detect)
                {
                    // A symbol named Any matches every detected symbol, whatever the name the
                    // engine reports.
                    if (MultitouchGestureName.Any.CompareTo(GestureName) == 0)
                    {
                        bGestureMatched = true;
                    }
                    else
                    {
                        // Symbols compare by bare name, without contact point counts appended.
                        bGestureMatched = multitouchConfiguration.GestureName.CompareTo(GestureName.ToString()) == 0;
                    }
                    if (bGestureMatched)
                    {
                        // Set only on a match, so the command parameter holds the last matched
                        // event.
                        this.OwnerGestureBinding.CommandParameter = multitouchConfiguration;
                    }
                }
            }
            return bGestureMatched;
        }
        #endregion
    }
}
