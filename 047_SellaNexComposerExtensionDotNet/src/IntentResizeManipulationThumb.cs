/*
 * Turns mouse drags on a resize thumb into resize intents for a manipulation client.
 * StartThumbDragging builds a ResizeManipulationIntent from the thumb's direction, ratio and
 * content settings and reports it as started and intended. ExecuteThumbDragging then updates its
 * cumulated and per-step offsets from the initial and last mouse positions in the client's
 * reference element. StopThumbDragging reports completion and drops the intent, and the three
 * dependency properties are read only at drag start.
 */
using System.Windows;
using System.Windows.Input;
using SellaNex.Composer.Contracts.Services;
using Scene.Plugin.Composer.Manipulation;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Extension.DotNet
{
    /// <summary>
    /// This class inherit from manipulation thumb.
    /// It implements a move thumb using intent system.
    /// The thumb is used to drag the adorned elemnt to resize it.
    /// </summary>
    public class IntentResizeManipulationThumb : IntentManipulationThumb
    {
        #region dependency properties

        /// <summary>
        /// Which handle this thumb acts as; defaults to bottom-right.
        /// </summary>
        public static readonly DependencyProperty ResizeDirectionProperty = 
            DependencyProperty.Register("ResizeDirection", 
            typeof(ResizeDirections), 
            typeof(IntentResizeManipulationThumb), 
            new FrameworkPropertyMetadata(ResizeDirections.eBottomRight));


        public ResizeDirections ResizeDirection
        {
            get { return (ResizeDirections)GetValue(ResizeDirectionProperty); }
            set { SetValue(ResizeDirectionProperty, value); }
        }


        /// <summary>
        /// Defaults to false; copied into the intent when a drag starts.
        /// </summary>
        public static readonly DependencyProperty KeepRatioProperty = 
            DependencyProperty.Register("KeepRatio", 
            typeof(bool), 
            typeof(IntentResizeManipulationThumb), 
            new FrameworkPropertyMetadata(false));


        public bool KeepRatio
        {
            get { return (bool)GetValue(KeepRatioProperty); }
            set { SetValue(KeepRatioProperty, value); }
        }


        /// <summary>
        /// Defaults to false; like the others, it is copied only at drag start.
        /// </summary>
        public static readonly DependencyProperty KeepContentUnchangedProperty = 
            DependencyProperty.Register("KeepContentUnchanged", 
            typeof(bool), 
            typeof(IntentResizeManipulationThumb), 
            new FrameworkPropertyMetadata(false));

        
        public bool KeepContentUnchanged
        {
            get { return (bool)GetValue(KeepContentUnchangedProperty); }
            set { SetValue(KeepContentUnchangedProperty, value); }
        }

        #endregion

        #region members

        /// <summary>
        /// Drag-start mouse position in the reference element; CumulatedOffset is measured from it
        /// for the whole drag.
        /// </summary>
        protected Point m_ptInitialMousePosition;
        protected Point m_ptLastMousePosition;
        protected ResizeManipulationIntent m_refIntent;

        #endregion

        #region constructor & destructor

        public IntentResizeManipulationThumb(IIFWServicesLocator refServicesLocator, IManipulationIntentClient refManipulationClient) : base(refServicesLocator, refManipulationClient)
        {
        }

        #endregion

        #region protected methods

        protected override void StartThumbDragging(MouseEventArgs e)
        {
            if (ManipulationClient != null)
            {
                FrameworkElement refManipulationElement = ManipulationClient.GetManipulationReference();

                // With no reference element, no intent is built and the client hears nothing of
                // this drag.
                if (refManipulationElement != null)
                {
                    // Retrieves current starting mouse position
                    m_ptInitialMousePosition = e.GetPosition(refManipulationElement);
                    m_ptLastMousePosition = m_ptInitialMousePosition;

                    m_refIntent = new ResizeManipulationIntent();
                    // Because these values are snapshotted here, changing ResizeDirection,
                    // KeepRatio or KeepContentUnchanged during a drag takes effect only on the
                    // next one.
                    m_refIntent.Direction = ResizeDirection;
                    m_refIntent.KeepRatio = KeepRatio;
                    m_refIntent.KeepContentUnchanged = KeepContentUnchanged;

                    ManipulationClient.HandleManipulationStarted(m_refIntent);
                    ManipulationClient.HandleManipulationIntended(m_refIntent);
                }
            }
        }

        protected override void ExecuteThumbDragging(MouseEventArgs e)
        {
            if (ManipulationClient != null)
            {
                FrameworkElement refManipulationElement = ManipulationClient.GetManipulationReference();

                if (refManipulationElement != null)
                {
                    // Retrieves current mouse position
                    Point ptMousePosition = e.GetPosition(refManipulationElement);

                    // Performs cumulated and last mouse offsets
                    m_refIntent.CumulatedOffset = new Point(ptMousePosition.X - m_ptInitialMousePosition.X, ptMousePosition.Y - m_ptInitialMousePosition.Y);
                    // The last mouse position is reset when a drag starts. The first
                    // LastOffset is therefore measured from the drag's starting point.
                    m_refIntent.LastOffset = new Point(ptMousePosition.X - m_ptLastMousePosition.X, ptMousePosition.Y - m_ptLastMousePosition.Y);
                    // For example, starting at (0,0), moves to (4,3) and then (10,5) give
                    // cumulated (4,3) then (10,5), and last (4,3) then (6,2).
                    m_ptLastMousePosition = ptMousePosition;

                    // Notifies the manipulation processor with modified data
                    ManipulationClient.HandleManipulationIntended(m_refIntent);
                }
            }
        }

        protected override void StopThumbDragging(MouseEventArgs e)
        {
            if (ManipulationClient != null)
            {
                // Completion reports the intent with the offsets from the final mouse move;
                // clearing it afterwards keeps a finished intent out of the next drag.
                ManipulationClient.HandleManipulationCompleted(m_refIntent);
            }

            // Resets the intent
            m_refIntent = null;
        }

        #endregion
    }
}
