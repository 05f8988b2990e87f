using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Media;

using SellaNex.Common;

namespace SellaNex.Controls.Common.Annotations
{
    /// <summary>
    /// Editor for drawing annotations on a template ink canvas; each collected stroke is tagged
    /// with whether its pen size follows a rescale, and ApplyScale reads that tag back.
    /// </summary>
    [TemplatePart(Name = "PART_InkCanvas", Type = typeof(IFWInkCanvas))]
    public class IFWAnnotationEditor : Control, IDisposable
    {
        #region AnnotationConfiguration
        public IFWAnnotationConfiguration AnnotationConfiguration
        {
            get { return (IFWAnnotationConfiguration)GetValue(AnnotationConfigurationProperty); }
            set { SetValue(AnnotationConfigurationProperty, value); }
        }

        public static readonly DependencyProperty AnnotationConfigurationProperty =
                    DependencyProperty.Register("AnnotationConfiguration", 
                                                typeof(IFWAnnotationConfiguration), 
                                                typeof(IFWAnnotationEditor),
                                                new FrameworkPropertyMetadata(null, OnAnnotationConfigurationChanged));

        private static void OnAnnotationConfigurationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWAnnotationEditor EditorAsCustomDependencyObject = d as IFWAnnotationEditor;
            IFWAnnotationConfiguration oldAnnotationConfiguration = e.OldValue as IFWAnnotationConfiguration;
            IFWAnnotationConfiguration newAnnotationConfiguration = EditorAsCustomDependencyObject.AnnotationConfiguration;
            EditorAsCustomDependencyObject.OnAnnotationConfigurationChanged(oldAnnotationConfiguration, newAnnotationConfiguration);
        }
        
        /// <summary>
        /// Called when AnnotationConfiguration property changed.
        /// </summary>
        /// <param name="oldAnnotationConfiguration">Old configuration.</param>
        /// <param name="newAnnotationConfiguration">New configuration.</param>
        protected virtual void OnAnnotationConfigurationChanged(IFWAnnotationConfiguration oldAnnotationConfiguration, IFWAnnotationConfiguration newAnnotationConfiguration)
        {
        }
        #endregion

        #region Strokes
        public StrokeCollection Strokes
        {
            get { return (StrokeCollection)GetValue(StrokesProperty); }
            set { SetValue(StrokesProperty, value); }
        }

        public static readonly DependencyProperty StrokesProperty =
                    DependencyProperty.Register("Strokes", 
                                                typeof(StrokeCollection), 
                                                typeof(IFWAnnotationEditor),
                                                new FrameworkPropertyMetadata(null, OnStrokesChanged));

        private static void OnStrokesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWAnnotationEditor EditorAsCustomDependencyObject = d as IFWAnnotationEditor;
            StrokeCollection oldStrokes = e.OldValue as StrokeCollection;
            StrokeCollection newStrokes = EditorAsCustomDependencyObject.Strokes;
            EditorAsCustomDependencyObject.OnStrokesChanged(oldStrokes, newStrokes);
        }

        /// <summary>
        /// Called when Strokes property changed.
        /// </summary>
        /// <param name="oldStrokes">Old strokes.</param>
        /// <param name="newStrokes">New strokes.</param>
        protected virtual void OnStrokesChanged(StrokeCollection oldStrokes, StrokeCollection newStrokes)
        {
        }
        #endregion

        /// <summary>
        /// Generated anew at each start, so the tag is only meaningful within the current process;
        /// strokes saved with it and reloaded later will not match and will scale without their pen
        /// size.
        /// </summary>
        public static Guid SCALE_STROKE_WHEN_RESIZE_GUID = Guid.NewGuid();

        protected IFWInkCanvas m_refPARTInkCanvas;

        public IFWAnnotationEditor()
        {
            // Set per instance, not as the property default, so editors never share one
            // StrokeCollection; the constructor value is still replaced by any binding.
            Strokes = new StrokeCollection();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            //*** Destroy Code ***//
            UnbindFromTemplateParts();
            // Unbinding must come before clearing, because clearing nulls the reference the
            // handler was attached to; the reverse order would leave the old canvas calling this
            // editor.
            ClearTemplateParts();

            //*** Create Code ***//
            GetTemplateParts();
            // OnApplyTemplate can run more than once, so the previous part is released first and
            // the new one bound second, keeping exactly one subscription.
            BindToTemplateParts();
        }

        /// <Doc>
        /// -EN:Getting all the references to parts of the control defined in the template.
        /// -FR:Récupérer toutes les références des parties de controle définies dans le template.
        /// </Doc> 
        public void GetTemplateParts()
        {
            m_refPARTInkCanvas = GetTemplateChild("PART_InkCanvas") as IFWInkCanvas;
        }

        /// <Doc>
        /// -EN: Binding dedicated methods to the relevent template parts.
        /// -FR:Binding des méthodes dédiées aux parties du template appropriées.
        /// </Doc> 
        public void BindToTemplateParts()
        {
            #region Guard
            if (m_refPARTInkCanvas != null)
            {
                m_refPARTInkCanvas.StrokeCollected += new InkCanvasStrokeCollectedEventHandler(OnPARTInkCanvasStrokeCollected);
            }
            #endregion
        }

        /// <Doc>
        /// -EN: Unbinding dedicated methods from the relevent template parts.
        /// -FR:Unbinding des méthodes dédiées aux parties du template appropriées.
        /// </Doc> 
        public void UnbindFromTemplateParts()
        {
            #region Guard
            if (m_refPARTInkCanvas != null)
            {
                m_refPARTInkCanvas.StrokeCollected -= new InkCanvasStrokeCollectedEventHandler(OnPARTInkCanvasStrokeCollected);
            }
            #endregion
        }

        /// <Doc>
        /// -EN: Clear references to all parts of the control defined in the template.
        /// -FR:Libérer toutes les références aux parties de controle définies dans le template.
        /// </Doc> 
        public void ClearTemplateParts()
        {
            #region Guard
            if (m_refPARTInkCanvas != null)
            {
                // The ink canvas is disposed here, so a template part must not be reused after the
                // template changes or the editor is disposed.
                m_refPARTInkCanvas.Dispose();
                m_refPARTInkCanvas = null;
            }
            #endregion
        }

        protected void OnPARTInkCanvasStrokeCollected(object sender, InkCanvasStrokeCollectedEventArgs e)
        {
            if (e.Stroke != null && AnnotationConfiguration != null)
            {
                // A stroke collected while AnnotationConfiguration is null is left untagged and
                // keeps its pen size when scaled.
                e.Stroke.AddPropertyData(IFWAnnotationEditor.SCALE_STROKE_WHEN_RESIZE_GUID, AnnotationConfiguration.ScaleStrokeWhenResize);
            }
        }

        /// <summary>
        /// Applies the scale to the editor's Strokes.
        /// </summary>
        public void ApplyScale(double dScaleX, double dScaleY)
        {
            // We build the transform to apply
            ScaleTransform oST = new ScaleTransform(dScaleX, dScaleY);

            // If Strokes is null, do nothing
            if (Strokes != null)
            {
                bool bScaleStrokeWhenResize;

                // We resize every stroke
                foreach (Stroke oStroke in Strokes)
                {
                    // Reset on each stroke so an untagged stroke never inherits the previous
                    // stroke's flag; untagged strokes keep their pen size.
                    bScaleStrokeWhenResize = false;

                    // We get if the stroke has to be resized
                    if (oStroke.ContainsPropertyData(IFWAnnotationEditor.SCALE_STROKE_WHEN_RESIZE_GUID))
                    {
                        // The cast assumes the tag holds a bool, as the collection handler stores
                        // it.
                        bScaleStrokeWhenResize = (bool)oStroke.GetPropertyData(IFWAnnotationEditor.SCALE_STROKE_WHEN_RESIZE_GUID);
                    }

                    // We transform the stroke
                    oStroke.Transform(oST.Value, bScaleStrokeWhenResize);
                }

                // The editor's ink is drawn by its template canvas, so this redraw request covers
                // only the control itself.
                this.InvalidateVisual();
            }
        }

        /// <summary>
        /// Clears all Strokes.
        /// </summary>
        public void ClearAllStrokes()
        {
            if (Strokes != null)
            {
                Strokes.Clear();
                this.InvalidateVisual();
            }
        }

        /// <summary>
        /// Frees all the ressources.
        /// </summary>
        public virtual void Dispose()
        {
            //*** Destroy Code ***//
            UnbindFromTemplateParts();
            ClearTemplateParts();

            // We clear all the strokes
            if (Strokes != null)
            {
                // Tags are removed before Clear so that strokes still held elsewhere no longer
                // carry this editor's data.
                foreach (Stroke oStroke in Strokes)
                {
                    if (oStroke.ContainsPropertyData(IFWAnnotationEditor.SCALE_STROKE_WHEN_RESIZE_GUID))
                    {
                        oStroke.RemovePropertyData(IFWAnnotationEditor.SCALE_STROKE_WHEN_RESIZE_GUID);
                    }
                }
                Strokes.Clear();
                // After Dispose, Strokes is null, and ApplyScale and ClearAllStrokes do nothing
                // until a new collection is set.
                Strokes = null;
            }

            // We clear the annotation configuration
            AnnotationConfiguration = null;
        }
    }

    /// <summary>
    /// Read-only view of strokes drawn by OnRender; it takes no input and clips ink that extends
    /// past its bounds.
    /// </summary>
    public class IFWAnnotationRenderer : Control, IDisposable
    {
        #region AnnotationConfiguration
        public IFWAnnotationConfiguration AnnotationConfiguration
        {
            get { return (IFWAnnotationConfiguration)GetValue(AnnotationConfigurationProperty); }
            set { SetValue(AnnotationConfigurationProperty, value); }
        }

        public static readonly DependencyProperty AnnotationConfigurationProperty =
                    DependencyProperty.Register("AnnotationConfiguration", 
                                                typeof(IFWAnnotationConfiguration), 
                                                typeof(IFWAnnotationRenderer),
                                                new FrameworkPropertyMetadata(null, OnAnnotationConfigurationChanged));

        private static void OnAnnotationConfigurationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWAnnotationRenderer EditorAsCustomDependencyObject = d as IFWAnnotationRenderer;
            IFWAnnotationConfiguration oldAnnotationConfiguration = e.OldValue as IFWAnnotationConfiguration;
            IFWAnnotationConfiguration newAnnotationConfiguration = EditorAsCustomDependencyObject.AnnotationConfiguration;
            EditorAsCustomDependencyObject.OnAnnotationConfigurationChanged(oldAnnotationConfiguration, newAnnotationConfiguration);
        }

        /// <summary>
        /// Called when AnnotationConfiguration property changed.
        /// </summary>
        /// <param name="oldAnnotationConfiguration">Old configuration.</param>
        /// <param name="newAnnotationConfiguration">New configuration.</param>
        protected virtual void OnAnnotationConfigurationChanged(IFWAnnotationConfiguration oldAnnotationConfiguration, IFWAnnotationConfiguration newAnnotationConfiguration)
        {
        }
        #endregion

        #region Strokes
        public StrokeCollection Strokes
        {
            get { return (StrokeCollection)GetValue(StrokesProperty); }
            set { SetValue(StrokesProperty, value); }
        }

        public static readonly DependencyProperty StrokesProperty =
                    DependencyProperty.Register("Strokes", 
                                                typeof(StrokeCollection), 
                                                typeof(IFWAnnotationRenderer),
                                                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnStrokesChanged));

        private static void OnStrokesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWAnnotationRenderer EditorAsCustomDependencyObject = d as IFWAnnotationRenderer;
            StrokeCollection oldStrokes = e.OldValue as StrokeCollection;
            StrokeCollection newStrokes = EditorAsCustomDependencyObject.Strokes;
            EditorAsCustomDependencyObject.OnStrokesChanged(oldStrokes, newStrokes);
        }

        /// <summary>
        /// Called when Strokes property changed.
        /// </summary>
        /// <param name="oldStrokes">Old strokes.</param>
        /// <param name="newStrokes">New strokes.</param>
        protected virtual void OnStrokesChanged(StrokeCollection oldStrokes, StrokeCollection newStrokes)
        {
        }
        #endregion

        public IFWAnnotationRenderer()
        {
            // Hit testing is off so touches pass through to the controls beneath the overlay.
            this.IsHitTestVisible = false;
            this.ClipToBounds = true;

            Strokes = new StrokeCollection();
        }

        protected override void OnRender(DrawingContext refDrawingContext)
        {
            base.OnRender(refDrawingContext);

            if (Strokes != null)
            {
                foreach (Stroke oStroke in Strokes)
                {
                    // Each stroke is drawn with its own attributes, so colour and width stay as
                    // set in the editor.
                    oStroke.Draw(refDrawingContext, oStroke.DrawingAttributes);
                }
            }
        }

        /// <summary>
        /// Applies the scale to the renderer's Strokes.
        /// </summary>
        public void ApplyScale(double dScaleX, double dScaleY)
        {
            // We build the transform to apply
            ScaleTransform oST = new ScaleTransform(dScaleX, dScaleY);

            // If Strokes is null, do nothing
            if (Strokes != null)
            {
                bool bScaleStrokeWhenResize;

                // We resize every stroke
                foreach (Stroke oStroke in Strokes)
                {
                    bScaleStrokeWhenResize = false;

                    // We get if the stroke has to be resized
                    if (oStroke.ContainsPropertyData(IFWAnnotationEditor.SCALE_STROKE_WHEN_RESIZE_GUID))
                    {
                        bScaleStrokeWhenResize = (bool)oStroke.GetPropertyData(IFWAnnotationEditor.SCALE_STROKE_WHEN_RESIZE_GUID);
                    }

                    // We transform the stroke
                    oStroke.Transform(oST.Value, bScaleStrokeWhenResize);
                }

                this.InvalidateVisual();
            }
        }

        /// <summary>
        /// Clears all Strokes.
        /// </summary>
        public void ClearAllStrokes()
        {
            if (Strokes != null)
            {
                Strokes.Clear();
                this.InvalidateVisual();
            }
        }

        /// <summary>
        /// Frees all the ressources.
        /// </summary>
        public virtual void Dispose()
        {
            // We clear all the strokes
            if (Strokes != null)
            {
                foreach (Stroke oStroke in Strokes)
                {
                    if (oStroke.ContainsPropertyData(IFWAnnotationEditor.SCALE_STROKE_WHEN_RESIZE_GUID))
                    {
                        oStroke.RemovePropertyData(IFWAnnotationEditor.SCALE_STROKE_WHEN_RESIZE_GUID);
                    }
                }
                Strokes.Clear();
                Strokes = null;
            }

            // We clear the annotation configuration
            AnnotationConfiguration = null;
        }
    }

}
