/*
 * Draws one FrameworkElement as an open polyline zone whose vertices are the screen positions of a
 * list of anchors. Each UpdateComponent call first resolves every anchor; if any one fails, the
 * zone is taken off the canvas and the update stops. Otherwise the content is added once and given
 * a z-order. It is handed a new PathGeometry only when the vertex list differs from the one cached
 * at the last build. The two properties follow the same validate, hook, notify and raise pattern
 * as the thumb component, and removal, shortcut forwarding and disposal mirror it too.
 */
namespace Scene.Plugin.Composer.Controls
{
    #region Namespaces

    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using SellaNex.Helpers;
    using SellaNex.MVVM.ViewModel;
    using System.Windows.Input;
    using SellaNex.Composer.Controls;
    using System.Windows.Shapes;
    using SellaNex.ServicesLocator.Interfaces.Logger;

    using Scene.Plugin.Composer.View;
    using System.Collections.Generic;

    #endregion

    public class ZoneDescription : ComponentDescription
    {
        #region Properties

        #region ZoneContent

        /// <summary>
        /// Drawn as a Path or as an IGeometryProvider; content of any other type is still added and
        /// layered, but it receives no geometry.
        /// </summary>
        protected FrameworkElement m_refZoneContent;

        /// <summary>
        /// Gets or sets the ZoneContent.
        /// </summary>
        /// <value>The ZoneContent.</value>
        public FrameworkElement ZoneContent
        {
            get
            {
                return m_refZoneContent;
            }
            set
            {
                FrameworkElement refOldValue = m_refZoneContent;
                // Reference inequality only, so setting the same element again raises nothing.
                if (this.ValidateZoneContentChange(refOldValue, value))
                {
                    m_refZoneContent = value;
                    this.HandleZoneContentChanged(refOldValue, m_refZoneContent);
                    this.NotifyPropertyChanged("ZoneContent");
                    this.RaiseZoneContentChanged(refOldValue, m_refZoneContent);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<FrameworkElement> ZoneContentChanged;

        protected void RaiseZoneContentChanged(FrameworkElement refOldValue, FrameworkElement refNewValue)
        {
            if (this.ZoneContentChanged != null)
            {
                this.ZoneContentChanged(this, new IFWPropertyChangedEventArgs<FrameworkElement>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateZoneContentChange(FrameworkElement refOldValue, FrameworkElement refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleZoneContentChanged(FrameworkElement refOldValue, FrameworkElement refNewValue)
        {
        }

        #endregion

        #region AnchorPositions

        /// <summary>
        /// The setter compares list references, so adding or removing anchors in the existing list
        /// raises no change events; the next update simply picks up the new contents.
        /// </summary>
        protected List<AdornerPosition> m_refAnchorPositions;

        /// <summary>
        /// Gets or sets the AnchorPositions.
        /// </summary>
        /// <value>The AnchorPositions.</value>
        public List<AdornerPosition> AnchorPositions
        {
            get
            {
                return m_refAnchorPositions;
            }
            set
            {
                List<AdornerPosition> refOldValue = m_refAnchorPositions;
                if (this.ValidateAnchorPositionsChange(refOldValue, value))
                {
                    m_refAnchorPositions = value;
                    this.HandleAnchorPositionsChanged(refOldValue, m_refAnchorPositions);
                    this.NotifyPropertyChanged("AnchorPositions");
                    this.RaiseAnchorPositionsChanged(refOldValue, m_refAnchorPositions);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<List<AdornerPosition>> AnchorPositionsChanged;

        protected void RaiseAnchorPositionsChanged(List<AdornerPosition> refOldValue, List<AdornerPosition> refNewValue)
        {
            if (this.AnchorPositionsChanged != null)
            {
                this.AnchorPositionsChanged(this, new IFWPropertyChangedEventArgs<List<AdornerPosition>>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateAnchorPositionsChange(List<AdornerPosition> refOldValue, List<AdornerPosition> refRequestedValue)
        {
            // A new list with the same anchors still counts as a change, because only the
            // references are compared.
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleAnchorPositionsChanged(List<AdornerPosition> refOldValue, List<AdornerPosition> refNewValue)
        {
        }

        #endregion

        #endregion

        #region Attributes

        /// <summary>
        /// Vertices used for the last geometry build; it stays null until one is built and is what
        /// the dirty check below compares against.
        /// </summary>
        protected Point[] m_arrPreviousPointPositions;

        #endregion

        #region Constructors

        /// <summary>
        /// ToList copies the sequence into a new list, so later changes to the caller's collection
        /// do not reach this component; a null sequence makes ToList throw.
        /// </summary>
        public ZoneDescription(FrameworkElement refContent, IEnumerable<AdornerPosition> refAnchorPositions)
        {
            this.ZoneContent = refContent;
            this.AnchorPositions = refAnchorPositions.ToList<AdornerPosition>();
        }

        #endregion

        #region Component interface implementation

        public override void UpdateComponent(ITransformProvider refTransformProvider, int nItemDepth, AdornersCanvas refCanvas)
        {
            try
            {
                if (this.ZoneContent != null)
                {
                    if (this.IsActive == true)
                    {
                        // Anchors are refreshed in list order, and the first failure returns at
                        // once, so any later anchors are not updated on that pass. An empty list
                        // skips the loop, adds the content and builds no geometry.
                        foreach (AdornerPosition refAnchorPosition in this.AnchorPositions)
                        {
                            if (refAnchorPosition.UpdateScreenPosition(refTransformProvider) == false)
                            {
                                // Si la position anchor actuelle ne peux être calculé pour plusieurs causes possibles
                                // Par exemple si le bound de l'anchor est null, ou si elle n'est pas visible a l'ecran
                                // il s'agit donc également de supprimer cette forme
                                if (this.m_bIsAddedToCanvas)
                                {
                                    refCanvas.Children.Remove(this.ZoneContent);
                                    this.m_bIsAddedToCanvas = false;
                                }
                                return;
                            }
                        }

                        // Unlike the thumb, no layout pass is forced here, because nothing below
                        // reads the content's measured size.
                        if (this.m_bIsAddedToCanvas == false)
                        {
                            refCanvas.Children.Add(this.ZoneContent);
                            this.m_bIsAddedToCanvas = true;
                        }

                        // Same layering rule as the thumb: the component's depth offset plus the
                        // item depth.
                        Panel.SetZIndex(this.ZoneContent, this.DepthOffset + nItemDepth);

                        // .Value cannot fail here because every anchor just reported a screen
                        // position.
                        Point[] arrNewPointPositions = (from item in this.AnchorPositions
                                                        select item.ScreenPosition.Value).ToArray();

                        // Modifier la géométrie
                        if (((from item in arrNewPointPositions
                              select item).Count() > 1))
                        {
                            // Eviter de re-stocker l'info si aucune position n'a changé
                            bool bIsDirty = false;
                            // The cache is dirty when no previous build exists or the vertex count
                            // changed; otherwise the points are compared one by one for exact
                            // equality. Example: the same three points as the last pass leave
                            // bIsDirty false, so the geometry is not replaced.
                            if ((m_arrPreviousPointPositions == null) || (arrNewPointPositions.Length != m_arrPreviousPointPositions.Length))
                            {
                                bIsDirty = true;
                            }
                            else
                            {
                                for (int nIter = 0; nIter != arrNewPointPositions.Length; ++nIter)
                                {
                                    if (arrNewPointPositions[nIter] != m_arrPreviousPointPositions[nIter])
                                    {
                                        bIsDirty = true;
                                        break;
                                    }
                                }
                            }

                            if (bIsDirty)
                            {
                                PathGeometry refPathGeometry = new PathGeometry();
                                // The true argument strokes the segment. Because the first vertex
                                // is both the start point and the first segment point, the figure
                                // opens with a zero-length step. The figure is not closed, so
                                // points A, B and C draw A-B-C without returning to A.
                                PolyLineSegment refPolyLineSegment = new PolyLineSegment(arrNewPointPositions, true);
                                PathFigure figure = new PathFigure();
                                figure.StartPoint = arrNewPointPositions.First();
                                figure.Segments.Add(refPolyLineSegment);
                                refPathGeometry.Figures.Add(figure);

                                // Path content receives Data and IGeometryProvider content
                                // receives Geometry; any other type gets nothing, though the cache
                                // below is still updated.
                                if (this.ZoneContent is Path)
                                {
                                    (this.ZoneContent as Path).Data = refPathGeometry;
                                }
                                else if (this.ZoneContent is IGeometryProvider)
                                {
                                    (this.ZoneContent as IGeometryProvider).Geometry = refPathGeometry;
                                }
                                // Each update builds a fresh array, so the stored reference is not
                                // changed by later passes.
                                m_arrPreviousPointPositions = arrNewPointPositions;
                            }
                        }
                    }
                    else
                    {
                        // Inactive zones keep their content but leave the canvas until an update
                        // finds them active again.
                        if (this.m_bIsAddedToCanvas == true)
                        {
                            refCanvas.Children.Remove(this.ZoneContent);
                            this.m_bIsAddedToCanvas = false;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // A failure is logged, the content is removed if the canvas still holds it, and
                // the flag is reset so the next successful update re-adds it.
                IFWLoggerHelper.WriteErrorEntry(null, "Fail to uptade adorner component.", e, IFWLogPriority.High);
                if ((refCanvas != null) && (this.ZoneContent != null) &&
                    refCanvas.Children.Contains(this.ZoneContent))
                    refCanvas.Children.Remove(this.ZoneContent);
                this.m_bIsAddedToCanvas = false;
            }
        }

        /// <summary>
        /// Only acts when the content was added, so calling it again or before any update changes
        /// nothing.
        /// </summary>
        public override void RemoveComponent(AdornersCanvas refCanvas)
        {
            if (this.ZoneContent != null)
            {
                if (this.m_bIsAddedToCanvas == true)
                {
                    refCanvas.Children.Remove(this.ZoneContent);
                    this.m_bIsAddedToCanvas = false;
                }
            }
        }

        public override bool NotifyKeyboardShortcut(Key refKey, ModifierKeys refModifier)
        {
            // Returns false unless the content implements IKeyShortcutClient and reports that it
            // handled the key.
            return (this.ZoneContent is IKeyShortcutClient) && (this.ZoneContent as IKeyShortcutClient).NotifyShortcut(refKey, refModifier);
        }

        /// <summary>
        /// Disposes the content if it supports it, then clears it through the setter, which raises
        /// ZoneContentChanged with the old element before the base class disposes.
        /// </summary>
        public override void Dispose()
        {
            if ((this.ZoneContent != null) &&
                (this.ZoneContent is IDisposable))
                (this.ZoneContent as IDisposable).Dispose();
            this.ZoneContent = null;

            // Appel dispose Base
            base.Dispose();
        }

        #endregion
    }

}
