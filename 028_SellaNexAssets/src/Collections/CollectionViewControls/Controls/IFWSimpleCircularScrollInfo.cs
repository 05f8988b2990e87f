/*
 * Minimal circular scroll state whose only real state is the offset, wrapped by FULL_CIRCLE, with
 * the owning viewer told through InvalidateScrollInfo on each change. Other members return fixed
 * answers: scrolling off, viewport 0, extent 360, item offsets 0, every item visible, clockwise.
 * The setters ignore their values.
 */
using System;

namespace SellaNex.Assets.Collections.CollectionViewControls.Controls
{
    public class IFWSimpleCircularScrollInfo : IIFWCircularScrollInfo, IDisposable
    {
        protected IFWCircularScrollViewer m_ScrollOwner;
        protected double m_offset = 0;
        public double FULL_CIRCLE = 360;

        public IFWSimpleCircularScrollInfo()
        {
        }

        public IFWCircularScrollViewer ScrollOwner
        {
            get
            {
                return m_ScrollOwner;
            }
            set
            {
                m_ScrollOwner = value;
            }
        }

        public bool CanScroll
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        public double Viewport
        {
            get
            {
                return 0;
            }
        }

        public double Extent
        {
            get
            {
                // Fixed at 360 and not tied to FULL_CIRCLE, so changing that field alters wrapping
                // but not the extent.
                return 360;
            }
        }

        public double Offset
        {
            get
            {
                return m_offset;
            }
        }

        public void SetOffset(double newOffset)
        {
            // -30 gives 330 and 400 gives 40; C# % keeps the dividend's sign, so -400 gives -40.
            m_offset = (newOffset + FULL_CIRCLE) % FULL_CIRCLE;
            if (ScrollOwner != null)
            {
                ScrollOwner.InvalidateScrollInfo();
            }
        }

        public double GetItemOffset(int i)
        {
            return 0;
        }

        public double GetScrollToItemOffset(int i)
        {

            return 0;
        }

        public double GetScrollByOffset(int scrollBy)
        {
            return 0;
        }

        public bool IsItemInViewport(int i)
        {
            return true;
        }

        public bool IsClockWise
        {
            get { return true; }
            set { return; }
        }

        public void Dispose()
        {
        }

    }
}
