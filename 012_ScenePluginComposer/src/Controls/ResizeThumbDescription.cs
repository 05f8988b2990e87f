namespace Scene.Plugin.Composer.Controls
{
    #region Namespaces

    using System;
    using System.Windows.Input;
    using SellaNex.MVVM.ViewModel;

    #endregion

    /// <summary>
    /// Resize handle whose cursor is rotated with the object in 45-degree steps, starting from the
    /// cursor given for angle 0.
    /// </summary>
    public class ResizeThumbDescription : ThumbDescription
    {
        #region Attributs

        /// <summary>
        /// référence initiale pour les snaps avec le curseur (il s'agit du curseur proposé pour l'angle 0)
        /// </summary>
        protected Cursor m_refReferenceCursor;

        /// <summary> 
        /// Angle précédent (pour les repositionnements de curseur lors des rotations) 
        /// </summary> 
        protected Nullable<double> m_dPreviousAngle = null;

        #endregion

        #region Connstructors

        public ResizeThumbDescription(System.Windows.FrameworkElement refThumbControl, AdornerPosition refAnchorPosition, Cursor refCursor, bool bRotate)
            : base(refThumbControl, refAnchorPosition, bRotate)
        {
            this.m_refReferenceCursor = refCursor;
        }

        #endregion

        #region Component interface implementation

        public override void UpdateComponent(ITransformProvider refTransformProvider, int nItemDepth, View.AdornersCanvas refCanvas)
        {
            // The base update runs first so AnchorPosition.ScreenRotation is current before the
            // cursor is chosen from it.
            base.UpdateComponent(refTransformProvider, nItemDepth, refCanvas);

            if ((this.ThumbControl != null) && (this.IsActive == true))
            {
                // Gerer les rotations de curseur (règle : curseur monte par pas de 45 degrés) 
                if ((m_dPreviousAngle == null) || (m_dPreviousAngle.Value != this.AnchorPosition.ScreenRotation))
                {
                    // l'angle de facteur est modulo 360 (tous nouveaux angles reste dans l'intervalle [0;360]) 
                    double dFactorAngle = (this.AnchorPosition.ScreenRotation % 360);
                    // Steps always start from the angle-0 cursor rather than the current one, so
                    // repeated updates never add up rotations.
                    Cursor refFactoredFderenceCursor = this.m_refReferenceCursor;
                    // C# % keeps the sign of the dividend, so -30 % 360 is -30; adding 360 brings
                    // it to 330.
                    if (dFactorAngle < 0)
                        dFactorAngle += 360;

                    // Le nombre de fois qu'il faut monter le curseur de 45 degrés pour obtenir le curseur 
                    // le plus adapté par rapport à l'angle obtenu 
                    int nFactorCount = (int)((dFactorAngle / 45) + 0.5);
                    // Rounds to the nearest step: 30 degrees gives (int)(0.67 + 0.5) = 1 step, 20
                    // degrees gives 0. 350 degrees gives 8 steps, a full turn back to the start. A
                    // cursor outside the four resize cursors is never changed.
                    for (int n = 0; n < nFactorCount; n++)
                    {
                        if (refFactoredFderenceCursor == Cursors.SizeNS)
                            refFactoredFderenceCursor = Cursors.SizeNESW;
                        else if (refFactoredFderenceCursor == Cursors.SizeNESW)
                            refFactoredFderenceCursor = Cursors.SizeWE;
                        else if (refFactoredFderenceCursor == Cursors.SizeWE)
                            refFactoredFderenceCursor = Cursors.SizeNWSE;
                        else if (refFactoredFderenceCursor == Cursors.SizeNWSE)
                            refFactoredFderenceCursor = Cursors.SizeNS;
                    }

                    // Modifier le curseur 
                    this.ThumbControl.Cursor = refFactoredFderenceCursor;
                    // Remembering the angle skips the cursor work on updates where the rotation
                    // did not change.
                    m_dPreviousAngle = this.AnchorPosition.ScreenRotation;
                }
            }
        }

        #endregion
    }
}
