/*
 * Drives a Canvas's animatable properties from its current size by interpolating between visual
 * states that each stand for a reference size. Once the canvas is loaded, BuildInterpolationArrays
 * reads the states of the named visual state group and turns each state into a size point. Each
 * point carries a dictionary holding the first key frame value of every double, point or color
 * property the state animates, and the points are then triangulated. On each SizeChanged, the new
 * width and height are located in one of the triangles, and GetInterpolatedExtendedPoint blends
 * the three corner dictionaries by scanline interpolation. Every resulting value is then written
 * back through its property definition. The size points, property definitions and triangles are
 * shared fields that only BuildInterpolationArrays replaces, and the triangles hold indices into
 * the size point list.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Interactivity;
using System.Windows.Media;
using System.Windows.Media.Animation;
using SellaNex.Maths;
using SellaNex.Maths.Triangulation;

namespace SellaNex.Behaviors
{
    #region declarations

    #endregion

    #region class definition

    public class IFWArtisticResizingBehavior : System.Windows.Interactivity.Behavior<Canvas>
    {
        #region public members

        #region dependency properties

        /// <summary>
        /// Name of the element whose Width and Height animations in each state give that state's
        /// reference size; that element's own timelines are never interpolated. Defaults to
        /// rctArtisticResizingReference.
        /// </summary>
        public static readonly DependencyProperty BoundingRectangleNameProperty = DependencyProperty.Register("BoundingRectangleName", typeof(string), typeof(IFWArtisticResizingBehavior),
                                                                               new FrameworkPropertyMetadata("rctArtisticResizingReference", new PropertyChangedCallback(OnBoundingRectangleNameChanged)));

        [CustomPropertyValueEditor(CustomPropertyValueEditor.Element)]
        public string BoundingRectangleName
        {
            get { return (string)GetValue(BoundingRectangleNameProperty); }
            set { SetValue(BoundingRectangleNameProperty, value); }
        }
        private static void OnBoundingRectangleNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((IFWArtisticResizingBehavior)d).OnBoundingRectangleNameChanged(e);
        }
        /// <summary>
        /// The base hook does nothing, so a new name only takes effect the next time
        /// BuildInterpolationArrays runs.
        /// </summary>
        protected virtual void OnBoundingRectangleNameChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Name of the visual state group whose states serve as reference sizes; groups with any
        /// other name are ignored. Defaults to ArtisticResizing.
        /// </summary>
        public static readonly DependencyProperty ArtisticVSMGroupNameProperty = DependencyProperty.Register("ArtisticVSMGroupName", typeof(string), typeof(IFWArtisticResizingBehavior),
                                                                                    new FrameworkPropertyMetadata("ArtisticResizing", new PropertyChangedCallback(OnArtisticVSMGroupNameChanged)));
        public string ArtisticVSMGroupName
        {
            get { return (string)GetValue(ArtisticVSMGroupNameProperty); }
            set { SetValue(ArtisticVSMGroupNameProperty, value); }
        }
        private static void OnArtisticVSMGroupNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((IFWArtisticResizingBehavior)d).OnArtisticVSMGroupNameChanged(e);
        }
        protected virtual void OnArtisticVSMGroupNameChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Only watched in design mode, where OnAttached wires nothing; setting it to true there
        /// lets the designer preview the interpolation.
        /// </summary>
        public static readonly DependencyProperty PreviewInDesignModeProperty = DependencyProperty.Register("PreviewInDesignMode", typeof(bool), typeof(IFWArtisticResizingBehavior),
                                                                                    new FrameworkPropertyMetadata(false, new PropertyChangedCallback(OnPreviewInDesignModeChanged)));
        public bool PreviewInDesignMode
        {
            get { return (bool)GetValue(PreviewInDesignModeProperty); }
            set { SetValue(PreviewInDesignModeProperty, value); }
        }

        private static void OnPreviewInDesignModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((IFWArtisticResizingBehavior)d).OnPreviewInDesignModeChanged(e);
        }

        /// <summary>
        /// Scratch binding target for GetDefaultPropertyValue: a one-time binding is set on it to
        /// read a property through a PropertyPath, then cleared again.
        /// </summary>
        public static readonly DependencyProperty DummyProperty = DependencyProperty.Register("Dummy", typeof(object), typeof(IFWArtisticResizingBehavior), new FrameworkPropertyMetadata(null));
        public object Dummy
        {
            get { return GetValue(DummyProperty); }
            set { SetValue(DummyProperty, value); }
        }
        #endregion

        #endregion

        #region protected members

        /// <summary>
        /// At run time, builds the tables now if the canvas is already loaded, otherwise at Loaded,
        /// so the ActualWidth and ActualHeight used as fallback reference sizes have been measured.
        /// SizeChanged is hooked either way and ignores events until the definitions list exists.
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();

            // In design mode nothing is wired here; OnPreviewInDesignModeChanged handles that
            // case.
            if (!DesignerProperties.GetIsInDesignMode(this.AssociatedObject))
            {
                if (this.AssociatedObject.IsLoaded)
                {
                    BuildInterpolationArrays();
                }
                else
                {
                    this.AssociatedObject.Loaded += OnAssociatedObjectLoaded;
                }

                // the control's actual size updates even when it's in a viewbox container.
                this.AssociatedObject.SizeChanged += OnAssociatedObjectSizeChanged;
            }
        }

        /// <summary>
        /// Design-time counterpart of OnAttached that acts only when the canvas is in design mode
        /// and already loaded. Turning the preview on rebuilds the tables and starts reacting to
        /// size changes. Turning it off only stops reacting, so the last applied values stay on the
        /// elements.
        /// </summary>
        protected virtual void OnPreviewInDesignModeChanged(DependencyPropertyChangedEventArgs e)
        {
            if (this.AssociatedObject != null
            && DesignerProperties.GetIsInDesignMode(this.AssociatedObject)
            && this.AssociatedObject.IsLoaded)
            {
                if (PreviewInDesignMode)
                {
                    // the control's actual size updates even when it's in a viewbox container.
                    BuildInterpolationArrays();
                    this.AssociatedObject.SizeChanged += OnAssociatedObjectSizeChanged;
                }
                else
                {
                    this.AssociatedObject.SizeChanged -= OnAssociatedObjectSizeChanged;
                }
            }
        }

        #endregion

        #region private members

        #region event handlers

        void OnAssociatedObjectLoaded(object sender, RoutedEventArgs e)
        {
            BuildInterpolationArrays();
        }

        /// <summary>
        /// Applies interpolated property values for the canvas's new size, treating the width and
        /// height as a point in the same space as the state reference sizes.
        /// </summary>
        void OnAssociatedObjectSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Null until BuildInterpolationArrays has run, so a size change before Loaded is
            // ignored.
            if (m_lstResizedPropertyDefinitions != null)
            {
                Point ptSizePoint = new Point(e.NewSize.Width, e.NewSize.Height);
                IFWTriangle? refFittingTriangle = null;
                // There is no break, so if the point lies in several triangles, the last one in
                // the list wins. A size outside every triangle, or exactly on an edge or vertex,
                // leaves all properties unchanged.
                foreach (IFWTriangle item in m_lstReferenceTriangles)
                {
                    if (TestPointIsInTriangle(ptSizePoint.X, ptSizePoint.Y, item))
                    {
                        refFittingTriangle = item;
                    }
                }

                if (refFittingTriangle != null)
                {
                    // Blends the triangle's three corner dictionaries for this exact size.
                    IFWExtendedPoint refResultPoint = GetInterpolatedExtendedPoint(refFittingTriangle.Value, ptSizePoint);
                    foreach (IFWResizedPropertyDefinition refPropertyDefinition in m_lstResizedPropertyDefinitions)
                    {
                        // Every definition has an entry because each corner dictionary was filled
                        // for all definitions, and each blend step copies every definition.
                        object objValue = ((Dictionary<IFWResizedPropertyDefinition, object>)refResultPoint.Attribute)[refPropertyDefinition];
                        refPropertyDefinition.SetPropertyValue(AssociatedObject, objValue);
                    }
                }
            }
        }

        #endregion

        #region interpolation algorithm

        /// <summary>
        /// Rebuilds the three shared tables from scratch. It makes one size point per state of the
        /// matching group and one property definition per distinct target name and property path
        /// animated by any of those states. It ends with the triangulation of the size points.
        /// </summary>
        void BuildInterpolationArrays()
        {
            m_lstResizedPropertyDefinitions = new List<IFWResizedPropertyDefinition>();
            m_lstSizePoints = new List<IFWExtendedPoint>();
            FrameworkElement refElement = AssociatedObject;
            // Groups are looked up on the canvas and then on each logical ancestor until one has
            // any. If the root is passed, the empty list from the last element is kept, so no size
            // point is produced.
            IList lstVisualStateGroups = VisualStateManager.GetVisualStateGroups(refElement);
            while (lstVisualStateGroups != null && lstVisualStateGroups.Count == 0)
            {
                refElement = (FrameworkElement)LogicalTreeHelper.GetParent(refElement);
                if (refElement == null)
                {
                    break;
                }

                lstVisualStateGroups = VisualStateManager.GetVisualStateGroups(refElement);
            }

            if (lstVisualStateGroups != null)
            {
                foreach (VisualStateGroup refVSMGroup in lstVisualStateGroups)
                {
                    // Group names are compared exactly, case included.
                    if (refVSMGroup.Name == this.ArtisticVSMGroupName)
                    {
                        foreach (VisualState refState in refVSMGroup.States)
                        {
                            // A state without a storyboard still yields a size point, at the
                            // canvas's current actual size, holding only default values.
                            Storyboard refStoryboard = refState.Storyboard ?? new Storyboard();
                            // Either dimension missing from the bounding rectangle's animations
                            // falls back to the canvas's actual dimension.
                            double dRefSizePointX = GetReferenceWidth(refStoryboard.Children);
                            double dRefSizePointY = GetReferenceHeight(refStoryboard.Children);
                            IFWExtendedPoint ptExtendedPoint = new IFWExtendedPoint(dRefSizePointX, dRefSizePointY);
                            Dictionary<IFWResizedPropertyDefinition, object> dicAttributes = new Dictionary<IFWResizedPropertyDefinition, object>();
                            ptExtendedPoint.Attribute = dicAttributes;
                            m_lstSizePoints.Add(ptExtendedPoint);

                            foreach (Timeline item in refStoryboard.Children)
                            {
                                string strTargetName = Storyboard.GetTargetName(item);
                                // Timelines on the bounding rectangle only define the reference
                                // size and are not interpolated.
                                if (strTargetName != BoundingRectangleName)
                                {
                                    PropertyPath refPropertyPath = Storyboard.GetTargetProperty(item);
                                    // Definitions are identified by target name plus this
                                    // invariant path text.
                                    string strPropertyPath = m_refPathConverter.ConvertToInvariantString(refPropertyPath);
                                    object objValue = null;
                                    ValueTypes eValueType = ValueTypes.Double;
                                    // Only the first key frame of a double, point or color key
                                    // frame animation is read, and eValueType records which
                                    // arithmetic AddFactorValue will use. Any other timeline type
                                    // leaves objValue null and is skipped below.
                                    if (item is DoubleAnimationUsingKeyFrames)
                                    {
                                        objValue = ((DoubleAnimationUsingKeyFrames)item).KeyFrames[0].Value;
                                        eValueType = ValueTypes.Double;
                                    }
                                    if (item is PointAnimationUsingKeyFrames)
                                    {
                                        objValue = ((PointAnimationUsingKeyFrames)item).KeyFrames[0].Value;
                                        eValueType = ValueTypes.Point;
                                    }
                                    if (item is ColorAnimationUsingKeyFrames)
                                    {
                                        objValue = ((ColorAnimationUsingKeyFrames)item).KeyFrames[0].Value;
                                        eValueType = ValueTypes.Color;
                                    }

                                    if (objValue == null)
                                    {
                                        continue;
                                    }

                                    // Test if the definition exist.
                                    IFWResizedPropertyDefinition refResizedPropertyDefinition = GetDefinitionForProperty(strTargetName, strPropertyPath);
                                    // The first state that animates a target/property pair creates
                                    // its definition, and later states reuse it, so each pair
                                    // appears once in m_lstResizedPropertyDefinitions.
                                    if (refResizedPropertyDefinition == null)
                                    {
                                        // The definition keeps both the PropertyPath, later used
                                        // by GetDefaultPropertyValue, and its text, matched as
                                        // PropertyName by GetDefinitionForProperty.
                                        refResizedPropertyDefinition = new IFWResizedPropertyDefinition(strTargetName, refPropertyPath, strPropertyPath, eValueType);
                                        m_lstResizedPropertyDefinitions.Add(refResizedPropertyDefinition);
                                    }

                                    // This is an indexer assignment, so if one storyboard animates
                                    // the same pair twice, the later timeline's value wins.
                                    dicAttributes[refResizedPropertyDefinition] = objValue;
                                }
                            }
                        }
                    }
                }
            }

            // Fill in all the points because the interpolation algo need to have an entry for every property, in each points.
            foreach (IFWResizedPropertyDefinition refPropertyDefinition in m_lstResizedPropertyDefinitions)
            {
                // The default is the property's value at build time, read once per definition and
                // shared by every state that does not animate it.
                object objDefaultValue = GetDefaultPropertyValue(refPropertyDefinition.TargetName, refPropertyDefinition.PropertyPath);
                foreach (IFWExtendedPoint refExtendedPoint in m_lstSizePoints)
                {
                    Dictionary<IFWResizedPropertyDefinition, object> dicAttributes = (Dictionary<IFWResizedPropertyDefinition, object>)refExtendedPoint.Attribute;
                    // Without this fill, ComputeMidExtendedPoint would throw when indexing a
                    // corner dictionary that lacks a definition.
                    if (!dicAttributes.ContainsKey(refPropertyDefinition))
                    {
                        dicAttributes[refPropertyDefinition] = objDefaultValue;
                    }
                }
            }

            // Triangles store p1, p2 and p3 as indices into m_lstSizePoints, so that list must not
            // be reordered or changed without triangulating again.
            m_lstReferenceTriangles = IFWGeometryHelper.Triangulate(m_lstSizePoints);
        }

        /// <summary>
        /// Linear search on target name and invariant path text; returns the first match, or null
        /// when none exists.
        /// </summary>
        IFWResizedPropertyDefinition GetDefinitionForProperty(string strTargetName, string strPropertyName)
        {
            IEnumerable<IFWResizedPropertyDefinition> items = m_lstResizedPropertyDefinitions.Where(item => item.TargetName == strTargetName && item.PropertyName == strPropertyName);
            if (items.Count() != 0)
            {
                return items.First();
            }

            return null;
        }

        /// <summary>
        /// Reads the current value of a property on a named element by binding Dummy to it one time
        /// and reading Dummy back. Clearing the binding afterwards frees Dummy for the next call.
        /// The element is resolved with FindName from the canvas, so it has to be reachable in the
        /// canvas's name scope.
        /// </summary>
        object GetDefaultPropertyValue(string strTargetName, PropertyPath refPropertyPath)
        {
            FrameworkElement refTargetedElement = (FrameworkElement)AssociatedObject.FindName(strTargetName);
            Binding refBinding = new Binding();
            refBinding.Source = refTargetedElement;
            refBinding.Path = refPropertyPath;
            refBinding.Mode = BindingMode.OneTime;
            BindingOperations.SetBinding(this, DummyProperty, refBinding);
            object objDefaultValue = Dummy;
            BindingOperations.ClearBinding(this, DummyProperty);

            return objDefaultValue;
        }

        /// <summary>
        /// Returns the first key frame value of the first non-empty double key frame animation on
        /// the bounding rectangle whose path text is exactly (FrameworkElement.Width). The text
        /// comparison is exact, so a path written in another form does not match. Otherwise it
        /// returns the canvas's current ActualWidth.
        /// </summary>
        protected double GetReferenceWidth(TimelineCollection lstTimeLines)
        {
            double dRefSizePoint = this.AssociatedObject.ActualWidth;
            IEnumerable<double> lstResultItems = lstTimeLines.Where(item => Storyboard.GetTargetName(item) == BoundingRectangleName
                                                                         && item is DoubleAnimationUsingKeyFrames
                                                                         && ((DoubleAnimationUsingKeyFrames)item).KeyFrames.Count != 0
                                                                         && m_refPathConverter.ConvertToInvariantString(Storyboard.GetTargetProperty(item)) == "(FrameworkElement.Width)")
                                                             .Select(item => ((DoubleAnimationUsingKeyFrames)item).KeyFrames[0].Value);

            if (lstResultItems.Count() != 0)
            {
                dRefSizePoint = lstResultItems.First();
            }
            return dRefSizePoint;
        }

        /// <summary>
        /// Same lookup as GetReferenceWidth, but for (FrameworkElement.Height), with ActualHeight
        /// as the fallback.
        /// </summary>
        protected double GetReferenceHeight(TimelineCollection lstTimeLines)
        {
            double dRefSizePoint = this.AssociatedObject.ActualHeight;
            IEnumerable<double> lstResultItems = lstTimeLines.Where(item => Storyboard.GetTargetName(item) == BoundingRectangleName
                                                                         && item is DoubleAnimationUsingKeyFrames
                                                                         && ((DoubleAnimationUsingKeyFrames)item).KeyFrames.Count != 0
                                                                         && m_refPathConverter.ConvertToInvariantString(Storyboard.GetTargetProperty(item)) == "(FrameworkElement.Height)")
                                                             .Select(item => ((DoubleAnimationUsingKeyFrames)item).KeyFrames[0].Value);

            if (lstResultItems.Count() != 0)
            {
                dRefSizePoint = lstResultItems.First();
            }
            return dRefSizePoint;
        }

        #endregion

        #region method used to calculate if a point is in a triangle

        /// <summary>
        /// True when point (dP1X, dP1Y) and ptP2 lie strictly on the same side of the line through
        /// ptA and ptB, meaning the cross products of AB with A→P1 and with A→P2 share a sign. A
        /// point on the line gives zero and so false.
        /// </summary>
        protected bool SameSide(double dP1X, double dP1Y, IFWExtendedPoint ptP2, IFWExtendedPoint ptA, IFWExtendedPoint ptB)
        {
            Vector refLineEnds = new Vector(ptB.X - ptA.X, ptB.Y - ptA.Y);
            Vector refPtTested = new Vector(dP1X - ptA.X, dP1Y - ptA.Y);
            Vector refOtherTriangleVertexPtPos = new Vector(ptP2.X - ptA.X, ptP2.Y - ptA.Y);

            double dResA = Vector.CrossProduct(refLineEnds, refPtTested);
            double dResB = Vector.CrossProduct(refLineEnds, refOtherTriangleVertexPtPos);
            // Example: with A (0,0) and B (10,0), P1 (5,5) gives 50 and P2 (0,-3) gives -30, so
            // the product is negative and the result is false.
            return dResA * dResB > 0;
        }
        /// <summary>
        /// A point is inside when, for each edge, it lies on the same side as the opposite vertex,
        /// so points on an edge or vertex count as outside.
        /// </summary>
        protected bool TestPointIsInTriangle(double dX, double dY, IFWTriangle refTriangle)
        {
            IFWExtendedPoint ptA = m_lstSizePoints[refTriangle.p1];
            IFWExtendedPoint ptB = m_lstSizePoints[refTriangle.p2];
            IFWExtendedPoint ptC = m_lstSizePoints[refTriangle.p3];
            return SameSide(dX, dY, ptA, ptB, ptC)
                && SameSide(dX, dY, ptB, ptA, ptC)
                && SameSide(dX, dY, ptC, ptA, ptB);
        }
        #endregion

        #region methods for interpolation algorithm

        /// <summary>
        /// Finds where the horizontal line through ptTestedPoint meets the line through the two
        /// side points. For a horizontal side, the result is the tested X on that side's Y instead.
        /// Example: for sides (0,0) and (100,200) and a tested Y of 50, the slope is 2 and X is 50
        /// / 2 + 0 = 25, giving (25, 50).
        /// </summary>
        Point GetMidPointPosition(IFWExtendedPoint[] ptSidePoints, Point ptTestedPoint)
        {
            Point refPtMid = new Point();
            if (IFWMathHelper.Equal(ptSidePoints[0].X, ptSidePoints[1].X))
            {
                // If the X is constant, the point is vertically aligned.
                refPtMid.X = ptSidePoints[0].X;
                refPtMid.Y = ptTestedPoint.Y;
            }
            else if (IFWMathHelper.Equal(ptSidePoints[0].Y, ptSidePoints[1].Y))
            {
                // If the Y is constant, the point is horizontally aligned.
                refPtMid.X = ptTestedPoint.X;
                refPtMid.Y = ptSidePoints[0].Y;
            }
            else
            {
                // Reached only when IFWMathHelper.Equal found neither the X nor the Y values
                // equal, so the slope dA is neither infinite nor zero.
                Vector vecRef = new Vector(ptSidePoints[1].X - ptSidePoints[0].X, ptSidePoints[1].Y - ptSidePoints[0].Y);

                // y = a*x+b
                double dA = vecRef.Y / vecRef.X;

                // x = (y-b)/a;
                double dX = (ptTestedPoint.Y - ptSidePoints[0].Y) / dA + ptSidePoints[0].X;

                // The point is on our diagonal.
                refPtMid.X = dX;
                refPtMid.Y = ptTestedPoint.Y;
            }

            return refPtMid;
        }

        /// <summary>
        /// Creates an extended point at the position from GetMidPointPosition and blends every
        /// property between the two side points by distance along the side. With t = |p0→mid| /
        /// |p0→p1|, p0 gets weight 1 - t and p1 gets t; for example, t = 0.25 gives 0.75·A +
        /// 0.25·B.
        /// </summary>
        IFWExtendedPoint ComputeMidExtendedPoint(IFWExtendedPoint[] arrSidePoints, Point ptTestedPoint)
        {
            Point refMidPointPos = GetMidPointPosition(arrSidePoints, ptTestedPoint);

            Vector refDiagonalVector = new Vector(arrSidePoints[1].X - arrSidePoints[0].X, arrSidePoints[1].Y - arrSidePoints[0].Y);
            Vector refRealPointVector = new Vector(refMidPointPos.X - arrSidePoints[0].X, refMidPointPos.Y - arrSidePoints[0].Y);

            double dCoef2 = 1- refRealPointVector.Length / refDiagonalVector.Length;
            double dCoef1 = 1- dCoef2;

            // Compute ratio values with the 2 sides
            Dictionary<IFWResizedPropertyDefinition, object> dicAttributes = new Dictionary<IFWResizedPropertyDefinition, object>();
            IFWExtendedPoint refRespected = new IFWExtendedPoint(refMidPointPos.X, refMidPointPos.Y, dicAttributes);
            foreach (var item in m_lstResizedPropertyDefinitions)
            {
                object objValueA = ((Dictionary<IFWResizedPropertyDefinition, object>)arrSidePoints[0].Attribute)[item];
                object objValueB = ((Dictionary<IFWResizedPropertyDefinition, object>)arrSidePoints[1].Attribute)[item];

                // Compute the result value
                object objRespectedValue = AddFactorValue(item.ValueType, null, dCoef2, objValueA);
                // The first call, with a null source, starts the sum at A·dCoef2; this one adds
                // B·dCoef1.
                objRespectedValue = AddFactorValue(item.ValueType, objRespectedValue, dCoef1, objValueB);

                dicAttributes[item] = objRespectedValue;
            }
            return refRespected;
        }

        /// <summary>
        /// Interpolates inside a triangle along a scanline. The vertices are sorted by Y, and two
        /// edges sharing the lowest-Y or highest-Y vertex are cut at the tested Y. The result is
        /// blended horizontally between the two cut points.
        /// </summary>
        IFWExtendedPoint GetInterpolatedExtendedPoint(IFWTriangle refTriangle, Point ptTestedPoint)
        {
            IFWExtendedPoint[] arrPoint = new IFWExtendedPoint[3];
            arrPoint[0] = m_lstSizePoints[refTriangle.p1];
            arrPoint[1] = m_lstSizePoints[refTriangle.p2];
            arrPoint[2] = m_lstSizePoints[refTriangle.p3];

            // Sort the array by the Y 0 = min / 2 = max.
            IFWExtendedPoint[] arrYSortedPoints = arrPoint.OrderBy(item => item.Y).ToArray();

            IFWExtendedPoint[] arrMid = new IFWExtendedPoint[2];
            IFWExtendedPoint[] arrRespected1 = new IFWExtendedPoint[2];
            IFWExtendedPoint[] arrRespected2 = new IFWExtendedPoint[2];
            // If the tested Y is below the middle vertex's Y, both edges start at the lowest-Y
            // vertex. Otherwise, equal Y included, both start at the highest-Y vertex. Either way,
            // each chosen edge spans the tested Y.
            if (arrYSortedPoints[1].Y > ptTestedPoint.Y)
            {
                // tested point "above" the mid precomputed point
                arrMid[0] = arrYSortedPoints[0];
                arrMid[1] = arrYSortedPoints[1];

                arrRespected1[0] = arrYSortedPoints[0];
                arrRespected1[1] = arrYSortedPoints[2];
            }
            else
            {
                arrMid[0] = arrYSortedPoints[2];
                arrMid[1] = arrYSortedPoints[0];

                arrRespected1[0] = arrYSortedPoints[2];
                arrRespected1[1] = arrYSortedPoints[1];
            }

            // Example: for vertices (0,0), (200,100), (100,300) and a tested point (100,50), the
            // edges from (0,0) are cut at (100,50) with t = 0.5 and at about (16.7,50) with t =
            // 1/6. The final blend gives weight 1 to the first cut point, since the tested X
            // equals its X.
            arrRespected2[0] = ComputeMidExtendedPoint(arrMid, ptTestedPoint);
            arrRespected2[1] = ComputeMidExtendedPoint(arrRespected1, ptTestedPoint);

            // When neither edge is horizontal, both cut points share the tested Y, so
            // GetMidPointPosition takes its horizontal branch and lands on the tested point
            // itself.
            return ComputeMidExtendedPoint(arrRespected2, ptTestedPoint);
        }

        /// <summary>
        /// Adds objValue scaled by dFactor onto objSource for the Double, Point and Color types. A
        /// null source starts a new sum. Colors are combined per scRGB channel, alpha included, and
        /// any other type yields null.
        /// </summary>
        object AddFactorValue(ValueTypes eValueType, object objSource, double dFactor, object objValue)
        {
            object resultValue = null;
            if (objSource == null)
            {
                switch (eValueType)
                {
                    case ValueTypes.Double:
                        // Example: 40 with factor 0.25 gives 10, and a later call adding 80 with
                        // factor 0.75 gives 70.
                        resultValue = (double)objValue * dFactor;
                        break;
                    case ValueTypes.Point:
                        Point refResultPt = new Point();
                        Point refSource = (Point)objValue;
                        refResultPt.X = refSource.X * dFactor;
                        refResultPt.Y = ((Point)objValue).Y * dFactor;
                        resultValue = refResultPt;
                        break;
                    case ValueTypes.Color:
                        System.Windows.Media.Color refColor = new System.Windows.Media.Color();
                        Color refSourceColor = (Color)objValue;
                        refColor.ScR = (float)(refSourceColor.ScR * dFactor);
                        refColor.ScG = (float)(((Color)objValue).ScG * dFactor);
                        refColor.ScB = (float)(((Color)objValue).ScB * dFactor);
                        refColor.ScA = (float)(((Color)objValue).ScA * dFactor);
                        resultValue = refColor;
                        break;
                }
            }
            else
            {
                switch (eValueType)
                {
                    case ValueTypes.Double:
                        resultValue = (double)objSource + (double)objValue * dFactor;
                        break;
                    case ValueTypes.Point:
                        Point refResultPt = new Point();
                        refResultPt.X = ((Point)objSource).X + ((Point)objValue).X * dFactor;
                        refResultPt.Y = ((Point)objSource).Y + ((Point)objValue).Y * dFactor;
                        resultValue = refResultPt;
                        break;
                    case ValueTypes.Color:
                        System.Windows.Media.Color refColor = new System.Windows.Media.Color();
                        Color refSourceColor = (Color)objSource;
                        refColor.ScR = refSourceColor.ScR + (float)(((Color)objValue).ScR * dFactor);
                        refColor.ScG = ((Color)objSource).ScG + (float)(((Color)objValue).ScG * dFactor);
                        refColor.ScB = ((Color)objSource).ScB + (float)(((Color)objValue).ScB * dFactor);
                        refColor.ScA = ((Color)objSource).ScA + (float)(((Color)objValue).ScA * dFactor);
                        resultValue = refColor;
                        break;
                }
            }

            return resultValue;
        }
        #endregion

        /// <summary>
        /// Converts PropertyPath values to the invariant strings used to identify properties and to
        /// match the bounding rectangle's Width and Height paths.
        /// </summary>
        private PropertyPathConverter m_refPathConverter = new PropertyPathConverter();

        /// <summary>
        /// One reference size per visual state, each carrying a dictionary from property definition
        /// to that state's value.
        /// </summary>
        private List<IFWExtendedPoint> m_lstSizePoints;
        /// <summary>
        /// Distinct animated target/property pairs; it stays null until the first build, which is
        /// how SizeChanged knows the tables are ready.
        /// </summary>
        private List<IFWResizedPropertyDefinition> m_lstResizedPropertyDefinitions;
        /// <summary>
        /// Triangulation of m_lstSizePoints from IFWGeometryHelper, as index triples into that
        /// list.
        /// </summary>
        private List<IFWTriangle> m_lstReferenceTriangles;
        #endregion
    }
    #endregion
}
