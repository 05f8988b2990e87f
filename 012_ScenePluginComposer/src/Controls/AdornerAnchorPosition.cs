/*
 * Holds a fixed anchor point with optional offsets and, on each update, asks a transform provider
 * for its screen position and rotation. A shared position is transformed only while it has no
 * screen position yet, so later calls keep the first result; an unshared one is recomputed on
 * every call. The return value tells the caller whether a screen position exists.
 */
namespace Scene.Plugin.Composer.Controls
{
    #region Namespace

    using System.Windows;
    using SellaNex.MVVM.ViewModel;

    #endregion

    public class AdornerAnchorPosition : AdornerPosition
    {
        #region Properties

        /// <summary>
        /// Plain public fields with no change notification; the provider gets them only through
        /// this instance, which is passed to it below.
        /// </summary>
        public double XPosition;
        public double YPosition;
        public double XOffset;
        public double YOffset;

        #endregion

        #region Constructor

        #region Constructors

        public AdornerAnchorPosition(double dXPosition, double dYPosition, double dXOffset = 0.0, double dYOffset = 0.0)
        {
            this.XPosition = dXPosition;
            this.YPosition = dYPosition;
            this.XOffset = dXOffset;
            this.YOffset = dYOffset;
        }
        #endregion

        #endregion

        #region Parent Implementation

        public override bool UpdateScreenPosition(ITransformProvider refTransformProvider)
        {
            if (this.IsShared == true)
            {
                // Ne récupérer l'info accélératrice que si elle est disponible
                // Notifier l'etat des éventuelles modifications
                if (this.ScreenPosition == null)
                {
                    this.ScreenPosition = refTransformProvider.TransformPosition(this);
                    this.ScreenRotation = refTransformProvider.TransformRotation(this);
                }
            }
            else
            {
                this.ScreenPosition = refTransformProvider.TransformPosition(this);
                this.ScreenRotation = refTransformProvider.TransformRotation(this);
            }

            // False means the provider gave no screen position; the thumb and zone components then
            // take their element off the canvas.
            return (this.ScreenPosition != null);
        }

        #endregion
    }
}
