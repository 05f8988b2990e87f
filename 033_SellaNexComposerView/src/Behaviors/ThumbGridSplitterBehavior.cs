/*
 * Resizes the Grid column that contains the thumb as the thumb is dragged. On the first DragDelta
 * the behavior finds the ancestor Grid, reads the thumb's Grid.Column, and caches that
 * ColumnDefinition for all later drags.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interactivity;
using SellaNex.Helpers;

namespace SellaNex.Composer.View.Behaviors
{
    /// <summary>
    /// This behavior allows the thumb to modify the width of a column defined in the Grid.
    /// </summary>
    public class ThumbGridSplitterBehavior : Behavior<Thumb>
    {
        /// <summary>
        /// Cached once and never refreshed, so moving the thumb to another column after the first
        /// drag has no effect.
        /// </summary>
        private ColumnDefinition _columnDefinition;

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.DragDelta += OnAssociatedObjectDragDelta;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.DragDelta -= OnAssociatedObjectDragDelta;
            base.OnDetaching();
        }


        #region Events
        private void OnAssociatedObjectDragDelta(object sender, DragDeltaEventArgs args)
        {
            if (_columnDefinition == null)
            {
                var grid = AssociatedObject.FindAncestor<Grid>();
                if (grid != null)
                {
                    // An index at or beyond the column count leaves the cache null, and the drag
                    // is retried on the next delta.
                    int columnIndex = (int)AssociatedObject.GetValue(Grid.ColumnProperty);
                    if (columnIndex < grid.ColumnDefinitions.Count)
                    {
                        _columnDefinition = grid.ColumnDefinitions[columnIndex];
                    }
                }
            }

            if (_columnDefinition != null)
            {
                // Dragging right shrinks the column, and the width is clamped at zero. For
                // example, ActualWidth 200 with HorizontalChange 30 gives a fixed pixel width of
                // 170, which replaces any star or auto sizing.
                _columnDefinition.Width = new GridLength(Math.Max(0, _columnDefinition.ActualWidth - args.HorizontalChange));
            }
        }
        #endregion
    }
}
