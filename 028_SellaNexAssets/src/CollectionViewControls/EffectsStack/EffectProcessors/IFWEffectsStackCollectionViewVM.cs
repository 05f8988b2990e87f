/*
 * Builds, for each layer of an effects stack, one WPF element that combines that layer's control
 * with the combined result of all layers below it. The base constructor calls
 * UpdateEffectsCombinaison and stores the result in EffectsCombinaison, and only then does each
 * subclass constructor set whether the layer's control takes hit tests. The layer's control is
 * drawn through a BitmapCacheBrush rather than placed in the new tree, while the element from
 * below is moved into the new Grid as a child. Of the processors here, only the dissolve one keeps
 * state for TimerUpdate, refreshing a snapshot over time.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using SellaNex.Assets.Containers.ContainerControls;
using Shazzam.Shaders;
using GrayscaleEffect = SellaNex.Assets.Effects.Shaders.GrayscaleEffect;

namespace SellaNex.Assets.CollectionViewControls.EffectsStack.EffectProcessors
{
    public class AeroEffectProcessor : EffectProcessor
    {
        public AeroEffectProcessor(String strEffectDescription, IFWEffectsStackContainerControl refAssociatedItem, FrameworkElement refUnderItemsAgregate)
            : base(strEffectDescription, refAssociatedItem, refUnderItemsAgregate)
        {
            refAssociatedItem.IsHitTestVisible = true;
        }

        protected override void UpdateEffectsCombinaison()
        {
            Grid refGridCombinaison = new Grid();

            // With nothing underneath, the result stays an empty Grid, so the bottom layer draws
            // nothing at all, not even its own control.
            if (m_refUnderItemsAgregate != null)
            {
                // One cached brush of the layer's control serves both as the shader's second
                // texture and as the fill of the rectangle drawn on top.
                BitmapCacheBrush bcbItem = new BitmapCacheBrush(m_refAssociatedItem);

                Grid refGridCasedItemsAgregate = new Grid()
                {
                    Width = Double.NaN,
                    Height = Double.NaN,
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Stretch
                };

                refGridCasedItemsAgregate.Children.Add(m_refUnderItemsAgregate);

                // The shader runs over the layers below, with this layer's cached image supplied
                // as its second input through Texture2.
                refGridCasedItemsAgregate.Effect = new AlphaBlurEffect()
                {
                    Texture2 = bcbItem
                };

                Rectangle refFinalItemsAgregateRectangle = new Rectangle()
                {
                    Stroke = null,
                    StrokeThickness = 0,
                    Width = Double.NaN,
                    Height = Double.NaN,
                    Fill = bcbItem
                };

                refGridCombinaison.Children.Add(refGridCasedItemsAgregate);
                // Added after the filtered grid, so the layer's own image is drawn above the
                // processed layers below.
                refGridCombinaison.Children.Add(refFinalItemsAgregateRectangle);
            }

            EffectsCombinaison = refGridCombinaison;
        }

    }

    /// <summary>
    /// Plain layering: the layers below, if any, then this layer's control drawn on top;
    /// UpdateEffects uses it for unmatched or missing effect definitions.
    /// </summary>
    public class IdleEffectProcessor : EffectProcessor
    {
        public IdleEffectProcessor(String strEffectDescription, IFWEffectsStackContainerControl refAssociatedItem, FrameworkElement refUnderItemsAgregate)
            : base(strEffectDescription, refAssociatedItem, refUnderItemsAgregate)
        {

                m_refAssociatedItem.IsHitTestVisible = true;
          
        }

        protected override void UpdateEffectsCombinaison()
        {
            Rectangle refFinalItemsAgregateRectangle = new Rectangle()
            {
                Stroke = null,
                StrokeThickness = 0,
                Width = Double.NaN,
                Height = Double.NaN
            };

            BitmapCacheBrush bcbItem = new BitmapCacheBrush(m_refAssociatedItem);
            refFinalItemsAgregateRectangle.Fill = bcbItem;

            Grid gridCombinaison = new Grid();

            // On the bottom layer there is nothing below, so the Grid holds only this layer's
            // image.
            if (m_refUnderItemsAgregate != null)
            {
                gridCombinaison.Children.Add(m_refUnderItemsAgregate);
            }

            gridCombinaison.Children.Add(refFinalItemsAgregateRectangle);

            EffectsCombinaison = gridCombinaison;
        }
    }

    public class DisolveEffectProcessor : EffectProcessor
    {
        /// <summary>
        /// Holds the latest scaled-down snapshot, stretched back to full size at 0.6 opacity under
        /// the layer's image.
        /// </summary>
        Image refDisolveImage;

        /// <summary>
        /// Grid of the trace image and the layer image; the miniature brush caches this whole grid,
        /// so each snapshot contains the previous trace and the trail fades by 0.6 per round, e.g.
        /// 0.6, then 0.36, then about 0.22.
        /// </summary>
        Grid refItemAndTrace;
        Grid refItemAndTraceMiniature;
        Rectangle rctMiniature;

        /// <summary>
        /// Time of the last pass; it starts at DateTime.MinValue, so the first TimerUpdate call
        /// always passes the 20 ms check.
        /// </summary>
        DateTime timNow;
        
        public DisolveEffectProcessor(String strEffectDescription, IFWEffectsStackContainerControl refAssociatedItem, FrameworkElement refUnderItemsAgregate)
            : base(strEffectDescription, refAssociatedItem, refUnderItemsAgregate)
        {

                m_refAssociatedItem.IsHitTestVisible = true;
        
        }

        public override void TimerUpdate()
        {
            // Allows at most one pass per 20 ms; since the owning timer also ticks about every 20
            // ms, a tick that comes slightly early is skipped.
            if ((DateTime.Now - timNow).TotalMilliseconds > 20)
            {
                // Skips snapshots until the layout is larger than 10 pixels per side and the
                // miniature is at least one pixel per side, which avoids zero-sized bitmaps.
                if (refItemAndTrace != null && refItemAndTrace.ActualWidth > 10 && refItemAndTrace.ActualHeight > 10
                    && rctMiniature != null && (int)rctMiniature.ActualWidth > 0 && (int)rctMiniature.ActualHeight > 0)
                {
                    // The bitmap uses the miniature size truncated to whole pixels, e.g. a 40.57
                    // by 30 rectangle gives a 40 by 30 bitmap at 96 dpi.
                    RenderTargetBitmap bmp = new RenderTargetBitmap((int)rctMiniature.ActualWidth, (int)rctMiniature.ActualHeight,
                        96d, 96d, PixelFormats.Pbgra32);

                    bmp.Render(rctMiniature);

                    refDisolveImage.Source = bmp;
                }

                // Reset on every pass of the throttle, even when the size checks skipped the
                // snapshot.
                timNow = DateTime.Now;
            }
        }

        protected override void UpdateEffectsCombinaison()
        {
            // Created here rather than in the constructor because this method runs inside the base
            // constructor, before this class's constructor body.
            refDisolveImage = new Image()
            {
                Width = Double.NaN,
                Height = Double.NaN,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                Opacity=0.6,
                Stretch = Stretch.Fill
            };


            Rectangle refFinalItemsAgregateRectangle = new Rectangle()
            {
                Stroke = null,
                StrokeThickness = 0,
                Width = Double.NaN,
                Height = Double.NaN
            };

            BitmapCacheBrush bcbItem = new BitmapCacheBrush(m_refAssociatedItem);
            refFinalItemsAgregateRectangle.Fill = bcbItem;

            Grid gridCombinaison = new Grid();

            if (m_refUnderItemsAgregate != null)
            {
                gridCombinaison.Children.Add(m_refUnderItemsAgregate);
            }

            refItemAndTrace = new Grid()
            {
                Width = Double.NaN,
                Height = Double.NaN,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch
            };

            refItemAndTrace.Children.Add(refDisolveImage);
            refItemAndTrace.Children.Add(refFinalItemsAgregateRectangle);
            // The trace grid sits above the layers below, so the fading trail and the layer cover
            // them.
            gridCombinaison.Children.Add(refItemAndTrace);

            // Opacity 0 hides the miniature on screen while it still takes part in layout and gets
            // the ActualWidth and ActualHeight TimerUpdate checks; RenderTargetBitmap renders
            // rctMiniature itself, so the parent's opacity does not blank the snapshot.
            refItemAndTraceMiniature = new Grid()
            {
                Width = Double.NaN,
                Height = Double.NaN,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                Opacity=0
            };

            // Sizes are read once, when the combination is built: a 400 by 300 layer gives 40 by
            // 30, while a layer not yet laid out has ActualWidth 0, giving a 0 by 0 miniature that
            // TimerUpdate skips.
            rctMiniature = new Rectangle()
            {
                Width = m_refAssociatedItem.ActualWidth / 10,
                Height = m_refAssociatedItem.ActualHeight / 10,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
                Fill = new BitmapCacheBrush(refItemAndTrace)
            };

            refItemAndTraceMiniature.Children.Add(rctMiniature);
            gridCombinaison.Children.Add(refItemAndTraceMiniature);

            EffectsCombinaison = gridCombinaison;
        }
    }
    

    /// <summary>
    /// Shows this layer's control only where the layers below are opaque, by using them as its
    /// opacity mask, while those layers stay visible underneath; the control takes no hit tests.
    /// </summary>
    public class EnvMapEffectProcessor : EffectProcessor
    {
        public EnvMapEffectProcessor(String strEffectDescription, IFWEffectsStackContainerControl refAssociatedItem, FrameworkElement refUnderItemsAgregate)
            : base(strEffectDescription, refAssociatedItem, refUnderItemsAgregate)
        {

                m_refAssociatedItem.IsHitTestVisible = false;
          
        }

        protected override void UpdateEffectsCombinaison()
        {
            Rectangle refFinalItemsAgregateRectangle = new Rectangle()
            {
                Stroke = null,
                StrokeThickness = 0,
                Width = Double.NaN,
                Height = Double.NaN
            };

            BitmapCacheBrush bcbItem = new BitmapCacheBrush(m_refAssociatedItem);
            refFinalItemsAgregateRectangle.Fill = bcbItem;

            Grid gridCombinaison = new Grid();

            if (m_refUnderItemsAgregate != null)
            {
                gridCombinaison.Children.Add(m_refUnderItemsAgregate);

                BitmapCacheBrush bcbUnderItemsAgregate = new BitmapCacheBrush(m_refUnderItemsAgregate);

                // The mask is a cached image of the same element added as the Grid's first child,
                // so shape and content match.
                refFinalItemsAgregateRectangle.OpacityMask = bcbUnderItemsAgregate;
            }

            gridCombinaison.Children.Add(refFinalItemsAgregateRectangle);

            EffectsCombinaison = gridCombinaison;
        }
    }

    /// <summary>
    /// Shows a grayscale copy of the layers below and redraws them in their original colors only
    /// where this layer's control is opaque; the control itself is not drawn.
    /// </summary>
    public class BlackAndWhiteEffectProcessor : EffectProcessor
    {
        public BlackAndWhiteEffectProcessor(String strEffectDescription, IFWEffectsStackContainerControl refAssociatedItem, FrameworkElement refUnderItemsAgregate)
            : base(strEffectDescription, refAssociatedItem, refUnderItemsAgregate)
        {
            // Any description containing "transparent" (case-sensitive), such as "b&w
            // transparent", makes the layer's control ignore hit tests; any other keeps them on.
            if (m_strEffectDescription.Contains("transparent"))
            {
                refAssociatedItem.IsHitTestVisible = false;
            }
            else
            {
                refAssociatedItem.IsHitTestVisible = true;
            }
        }

        protected override void UpdateEffectsCombinaison()
        {
            Grid gridCombinaison = new Grid();

            // On the bottom layer nothing is added, so the result is an empty Grid.
            if (m_refUnderItemsAgregate != null)
            {
                Grid refBlackAndWhiteFinalItemsAgregateGrid = new Grid()
                {
                    Width = Double.NaN,
                    Height = Double.NaN,
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Stretch,
                };

                refBlackAndWhiteFinalItemsAgregateGrid.Children.Add(m_refUnderItemsAgregate);

                refBlackAndWhiteFinalItemsAgregateGrid.Effect = new GrayscaleEffect()
                {
                    Amount = 1
                };

                Rectangle refFinalItemsAgregateRectangle = new Rectangle()
                {
                    Stroke=null,
                    StrokeThickness=0,
                    Width = Double.NaN,
                    Height = Double.NaN
                };

                BitmapCacheBrush bcbUnderItemsAgregate = new BitmapCacheBrush(m_refUnderItemsAgregate);
                refFinalItemsAgregateRectangle.Fill = bcbUnderItemsAgregate;

                BitmapCacheBrush bcbItem = new BitmapCacheBrush(m_refAssociatedItem);
                // The layer's alpha decides where the colored copy shows; where the control is
                // transparent, the grayscale copy beneath stays visible.
                refFinalItemsAgregateRectangle.OpacityMask = bcbItem;

                gridCombinaison.Children.Add(refBlackAndWhiteFinalItemsAgregateGrid);
                gridCombinaison.Children.Add(refFinalItemsAgregateRectangle);
            }

            EffectsCombinaison = gridCombinaison;
        }
    }

    /// <summary>
    /// Keeps the layers below visible only where this layer's control is opaque, using the
    /// control's cached image as the whole Grid's opacity mask; the control itself is not drawn.
    /// </summary>
    public class MaskEffectProcessor : EffectProcessor
    {
        public MaskEffectProcessor(String strEffectDescription, IFWEffectsStackContainerControl refAssociatedItem, FrameworkElement refUnderItemsAgregate)
            : base(strEffectDescription, refAssociatedItem, refUnderItemsAgregate)
        {
            // Same rule as the black-and-white layer: a "transparent" substring turns hit testing
            // off for the control.
            if (m_strEffectDescription.Contains("transparent"))
            {
                refAssociatedItem.IsHitTestVisible = false;
            }
            else
            {
                refAssociatedItem.IsHitTestVisible = true;
            }
        }

        protected override void UpdateEffectsCombinaison()
        {
            Grid gridCombinaison = new Grid();

            if (m_refUnderItemsAgregate != null)
            {
                gridCombinaison.Children.Add(m_refUnderItemsAgregate);
            }

            BitmapCacheBrush bcbItem = new BitmapCacheBrush(m_refAssociatedItem);
            // The mask is set even when nothing is below, leaving an empty masked Grid.
            gridCombinaison.OpacityMask = bcbItem;

            EffectsCombinaison = gridCombinaison;
        }
    }
}
