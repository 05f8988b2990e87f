/*
 * Hosts annotation strokes over a map, using an editable editor while the annotation tool is
 * active and a read-only renderer afterwards. The bound AnnotationConfiguration drives the switch
 * through its events: a new configuration whose tool is already active creates the editor, and
 * deactivation copies the editor's strokes into a renderer that takes the editor's place in the
 * root grid. OnApplyTemplate re-adds whichever of the two exists, so drawing can start before the
 * template is applied. A mask container from the template is sized to the clip, hidden during
 * snapshots and discarded when drawing ends.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using SellaNex.Common;
using SellaNex.Helpers;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Maps.Controls.GreatMaps.Annotations
{
    [TemplatePart(Name = "PART_GridRoot", Type = typeof(Grid))]
    public class IFWGreatMapsAnnotationMarkerControl : System.Windows.Controls.Control
    {
        protected Grid m_refPARTRoot = null;
        /// <summary>
        /// Non-null only while drawing mode is active; the Strokes getter and the snapshot methods
        /// test it to tell which mode the control is in.
        /// </summary>
        protected IFWGreatMapsAnnotationMarkerEditor	m_refEditor		= null;
        /// <summary>
        /// Created on the first finalize and kept afterwards, holding a clone of the last edited
        /// strokes.
        /// </summary>
        protected IFWGreatMapsAnnotationMarkerRenderer m_refRenderer = null;
        protected Grid m_refPARTAnnotationsMaskContainer = null;

        public static readonly System.Windows.DependencyProperty AnnotationConfigurationProperty = System.Windows.DependencyProperty.Register("AnnotationConfiguration", typeof(IFWAnnotationConfiguration), typeof(IFWGreatMapsAnnotationMarkerControl),
            new System.Windows.FrameworkPropertyMetadata(null, OnAnnotationConfigurationChanged));
        public IFWAnnotationConfiguration AnnotationConfiguration { get { return ((IFWAnnotationConfiguration)(GetValue(AnnotationConfigurationProperty))); } set { SetValue(AnnotationConfigurationProperty, value); } }
        /// <summary>
        /// Reads the previous value from the event args and the current one from the property, then
        /// passes them old first, new second to the virtual overload.
        /// </summary>
        private static void OnAnnotationConfigurationChanged(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
			var pSender = ((IFWGreatMapsAnnotationMarkerControl)(d));
			var pNewAnnotationsConfiguration = ((IFWAnnotationConfiguration)(e.OldValue));
			var pOldAnnotationsConfiguration = pSender.AnnotationConfiguration;
			pSender.OnAnnotationConfigurationChanged(pNewAnnotationsConfiguration, pOldAnnotationsConfiguration);
        }
        /// <summary>
        /// The old configuration is finalized before unsubscribing so its strokes reach the
        /// renderer. Example: swapping one active configuration for another finalizes first, so
        /// IniatilzeDrawingMode then finds no editor and builds a fresh one bound to the new
        /// configuration.
        /// </summary>
        protected virtual void OnAnnotationConfigurationChanged(IFWAnnotationConfiguration oldAnnotationConfiguration, IFWAnnotationConfiguration newAnnotationConfiguration)
        {
			if(oldAnnotationConfiguration != null)
			{
				if (oldAnnotationConfiguration.IsToolActivated)
					FinalizeDrawingMode();
				oldAnnotationConfiguration.IsToolActivatedChanged		-= OnIsDrawingModeActivatedChanged;
				oldAnnotationConfiguration.IsInSnapshotModeChanged		-= OnAnnotationConfigurationIsInSnapshotModeChanged;
			}

			if(newAnnotationConfiguration != null)
			{
				newAnnotationConfiguration.IsToolActivatedChanged		+= OnIsDrawingModeActivatedChanged;
				newAnnotationConfiguration.IsInSnapshotModeChanged		+= OnAnnotationConfigurationIsInSnapshotModeChanged;
				if (newAnnotationConfiguration.IsToolActivated)
					IniatilzeDrawingMode();
			}
        }
        /// <summary>
        /// The editor's collection wins while drawing, then the renderer's copy, and null when
        /// neither has been created.
        /// </summary>
        public StrokeCollection Strokes
		{
			get 
			{
				if(m_refEditor != null)					return m_refEditor.Strokes;
                if (m_refRenderer != null)              return m_refRenderer.Strokes;
                return null;

			}
		}
		public static readonly System.Windows.DependencyProperty	IsStrokesRenderingEnabledProperty = System.Windows.DependencyProperty.Register("IsStrokesRenderingEnabled", typeof(bool),
            typeof(Controls.GreatMaps.Annotations.IFWGreatMapsAnnotationMarkerControl),	new FrameworkPropertyMetadata(true, OnIsStrokesRenderingEnabledChanged));
		public bool IsStrokesRenderingEnabled { get { return ((bool)(GetValue(IsStrokesRenderingEnabledProperty))); } set { SetValue(IsStrokesRenderingEnabledProperty, value); } }

		private static void OnIsStrokesRenderingEnabledChanged(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            var pSender = ((Controls.GreatMaps.Annotations.IFWGreatMapsAnnotationMarkerControl)(d));
            var pNewIsStrokesRenderingEnabled = ((bool)(e.OldValue));
            var pOldIsStrokesRenderingEnabled = pSender.IsStrokesRenderingEnabled;
            pSender.OnIsStrokesRenderingEnabledChanged(pNewIsStrokesRenderingEnabled, pOldIsStrokesRenderingEnabled);
        }
        /// <summary>
        /// Only forwards the flag to a renderer that already exists.
        /// </summary>
        protected virtual void OnIsStrokesRenderingEnabledChanged(bool oldIsStrokesRenderingEnabled, bool newIsStrokesRenderingEnabled)
        {
			if(m_refRenderer != null)
				m_refRenderer.IsStrokeRenderingEnabled = newIsStrokesRenderingEnabled;
        }
        
        static IFWGreatMapsAnnotationMarkerControl()
        {
            // Makes the control use the default style keyed on its own type, which supplies the
            // template parts.
            System.Windows.FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(IFWGreatMapsAnnotationMarkerControl), new System.Windows.FrameworkPropertyMetadata(typeof(IFWGreatMapsAnnotationMarkerControl)));
        }
		public IFWGreatMapsAnnotationMarkerControl()
		{
		}
		/// <summary>
		/// Reacts only to deactivation; activation is not handled here.
		/// </summary>
		private void OnIsDrawingModeActivatedChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
		{
			if(args.NewValue)
				return;
			FinalizeDrawingMode();
		}
        protected void OnAnnotationConfigurationIsInSnapshotModeChanged(object sender, SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<bool> args)
        {
            if (args.NewValue)
                PrepareForSnapshot();
            else
                RestoreAfterSnapshot();
        }
        /// <summary>
        /// Returns early if an editor exists. The renderer leaves the grid so the editor replaces
        /// it; without a template yet, OnApplyTemplate adds the editor later.
        /// </summary>
        protected virtual void IniatilzeDrawingMode()
        {
            if(m_refEditor != null)
                return;

			m_refEditor = new IFWGreatMapsAnnotationMarkerEditor();
            m_refEditor.AnnotationConfiguration = AnnotationConfiguration;

			if(m_refPARTRoot != null)
			{
                if(m_refRenderer != null)
                    m_refPARTRoot.Children.Remove(m_refRenderer);
				m_refPARTRoot.Children.Add(m_refEditor);
			}
        }
		
		protected virtual void FinalizeDrawingMode()
        {
			if(m_refEditor == null)
				return;

            if(m_refRenderer == null)
                CreateRenderer();

            // With no editor strokes, the renderer keeps whatever strokes it had before.
            if (m_refEditor.Strokes != null)
                m_refRenderer.Strokes = m_refEditor.Strokes.Clone();

            if (m_refPARTRoot != null)
            {
				m_refPARTRoot.Children.Remove(m_refEditor);
				m_refPARTRoot.Children.Add(m_refRenderer);
			}
			// Clearing the editor ends drawing mode for Strokes, the snapshot methods and the next
			// initialization.
			m_refEditor = null;

            // The mask is collapsed and detached from its parent panel, so it stays gone until
            // OnApplyTemplate looks it up again.
            if(m_refPARTAnnotationsMaskContainer != null)
            {
                m_refPARTAnnotationsMaskContainer.Visibility = System.Windows.Visibility.Collapsed;
                var pOldParent = IFWVisualHelper.GetParentObject(m_refPARTAnnotationsMaskContainer) as Panel;
                if(pOldParent != null)
                    pOldParent.Children.Remove(m_refPARTAnnotationsMaskContainer);
                m_refPARTAnnotationsMaskContainer = null;
            }
        }
        protected virtual void CreateRenderer()
        {
            m_refRenderer = new Controls.GreatMaps.Annotations.IFWGreatMapsAnnotationMarkerRenderer();
        }
        /// <summary>
        /// The old root's children are cleared first because a WPF element can have only one
        /// parent; otherwise adding the editor or renderer to the new grid would throw.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (m_refPARTRoot != null)
                m_refPARTRoot.Children.Clear();

            m_refPARTRoot = GetTemplateChild("PART_GridRoot") as Grid;
            m_refPARTAnnotationsMaskContainer = GetTemplateChild("PART_AnnotationsMaskContainer") as Grid;

            if (m_refPARTRoot != null)
            {
                if (m_refEditor != null)
                    m_refPARTRoot.Children.Add(m_refEditor);

                else if (m_refRenderer != null)
                    m_refPARTRoot.Children.Add(m_refRenderer);
            }
        }
        /// <summary>
        /// Fits the mask to the part of a rectangular clip inside the control. Example: a clip at X
        /// 100 with width 500 on a control 400 wide gives width min(500, 300) = 300 and a left
        /// margin of 100. Other clip kinds leave the mask unchanged.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            if (m_refPARTAnnotationsMaskContainer != null)
            {
                var pClip = Clip as RectangleGeometry;
                if (pClip != null)
                {
                    m_refPARTAnnotationsMaskContainer.Width     = Math.Min(pClip.Rect.Width, sizeInfo.NewSize.Width - pClip.Rect.X);
                    m_refPARTAnnotationsMaskContainer.Height    = Math.Min(pClip.Rect.Height, sizeInfo.NewSize.Height - pClip.Rect.Y);
                    m_refPARTAnnotationsMaskContainer.Margin    = new Thickness(pClip.Rect.X, pClip.Rect.Y, 0, 0);
                }
            }
        }
        /// <summary>
        /// Acts only in drawing mode; Hidden keeps the mask's layout space, unlike the Collapsed
        /// used when drawing ends.
        /// </summary>
        protected virtual void PrepareForSnapshot()
        {
            if (m_refEditor == null)
                return;

            if (m_refPARTAnnotationsMaskContainer != null)
                m_refPARTAnnotationsMaskContainer.Visibility = System.Windows.Visibility.Hidden;
        }
        protected virtual void RestoreAfterSnapshot()
        {
            if (m_refEditor == null)
                return;

            if (m_refPARTAnnotationsMaskContainer != null)
                m_refPARTAnnotationsMaskContainer.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Scales whichever of renderer and editor exist so both stay in step.
        /// </summary>
        public void ApplyScale(double scaleX, double scaleY)
        {
            if (m_refRenderer != null)
                m_refRenderer.ApplyScale(scaleX, scaleY);
            if (m_refEditor != null)
                m_refEditor.ApplyScale(scaleX, scaleY);
        }
    }
}
