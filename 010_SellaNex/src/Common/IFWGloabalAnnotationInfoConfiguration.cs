/*
 * Holds the icons shared by annotation configurations: three single icons that raise change
 * events, an eraser-selected icon without an event, and two maps from a pen's stroke width, height
 * and opacity to its icon and its selected icon. The single-icon setters raise their event only
 * when the uri differs, but a pen icon setter raises PenIconsChanged on every call, even when it
 * sets the same value again. GetIconsForPen joins both maps into one pair for a pen.
 */
using System;
using System.Collections.Generic;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Common
{
    /// <summary>
    /// Icons shared by every annotation configuration that does not ignore the global one: the
    /// eraser, wipe and snapshot icons, and the icons of each pen, a pen being known by its
    /// stroke width, height and opacity.
    /// </summary>
    public class IFWGloabalAnnotationInfoConfiguration
    {
        /// <summary>
        /// Tuple keys compare the doubles exactly, so a pen set with width 2.0 is not found with
        /// 2.0000001.
        /// </summary>
        private readonly Dictionary<Tuple<double, double, double>, Uri> m_mapPenIcons = new Dictionary<Tuple<double, double, double>, Uri>();
        private readonly Dictionary<Tuple<double, double, double>, Uri> m_mapSelectedPenIcons = new Dictionary<Tuple<double, double, double>, Uri>();

        private Uri m_refEraserIcon;
        public Uri EraserIcon
        {
            get { return m_refEraserIcon; }
            set
            {
                Uri refOldValue = m_refEraserIcon;
                // Uri overloads != to compare by value, so assigning an equal uri built anew
                // raises no event.
                if (refOldValue != value)
                {
                    m_refEraserIcon = value;
                    if (EraserIconChanged != null)
                        EraserIconChanged(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, value));
                }
            }
        }
        public event IFWPropertyChangedEventHandler<Uri> EraserIconChanged;

        public Uri EraserIconSelected { get; set; }

        private Uri m_refWipeIcon;
        public Uri WipeIcon
        {
            get { return m_refWipeIcon; }
            set
            {
                Uri refOldValue = m_refWipeIcon;
                if (refOldValue != value)
                {
                    m_refWipeIcon = value;
                    if (WipeIconChanged != null)
                        WipeIconChanged(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, value));
                }
            }
        }
        public event IFWPropertyChangedEventHandler<Uri> WipeIconChanged;

        private Uri m_refTakeSnapshotIcon;
        public Uri TakeSnapshotIcon
        {
            get { return m_refTakeSnapshotIcon; }
            set
            {
                Uri refOldValue = m_refTakeSnapshotIcon;
                if (refOldValue != value)
                {
                    m_refTakeSnapshotIcon = value;
                    if (TakeSnapshotIconChanged != null)
                        TakeSnapshotIconChanged(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, value));
                }
            }
        }
        public event IFWPropertyChangedEventHandler<Uri> TakeSnapshotIconChanged;

        /// <summary>
        /// Raised when the icon or the selected icon of a pen is set.
        /// </summary>
        public event EventHandler PenIconsChanged;

        /// <summary>
        /// Overwrites any earlier icon for the same pen. A null icon is still stored, so the pen
        /// then counts as having an icon.
        /// </summary>
        public void SetIconForPen(double dStrokeWidth, double dStrokeHeight, double dStrokeOpacity, Uri refIcon)
        {
            m_mapPenIcons[Tuple.Create(dStrokeWidth, dStrokeHeight, dStrokeOpacity)] = refIcon;
            RaisePenIconsChanged();
        }

        public void SetSelectedIconForPen(double dStrokeWidth, double dStrokeHeight, double dStrokeOpacity, Uri refIcon)
        {
            m_mapSelectedPenIcons[Tuple.Create(dStrokeWidth, dStrokeHeight, dStrokeOpacity)] = refIcon;
            RaisePenIconsChanged();
        }

        /// <summary>
        /// Gives the icon and the selected icon of the pen (either may be null), or null when
        /// neither was set.
        /// </summary>
        public Tuple<Uri, Uri> GetIconsForPen(double dStrokeWidth, double dStrokeHeight, double dStrokeOpacity)
        {
            // Example: with only a selected icon set for (2, 2, 1), the result is (null,
            // selected). With neither set, the result is null. A stored null icon still yields a
            // pair.
            Tuple<double, double, double> refKey = Tuple.Create(dStrokeWidth, dStrokeHeight, dStrokeOpacity);
            Uri refIcon;
            Uri refSelectedIcon;
            bool bHasIcon = m_mapPenIcons.TryGetValue(refKey, out refIcon);
            bool bHasSelectedIcon = m_mapSelectedPenIcons.TryGetValue(refKey, out refSelectedIcon);

            if (!bHasIcon && !bHasSelectedIcon)
                return null;

            return new Tuple<Uri, Uri>(refIcon, refSelectedIcon);
        }

        private void RaisePenIconsChanged()
        {
            if (PenIconsChanged != null)
                PenIconsChanged(this, EventArgs.Empty);
        }
    }
}
