/*
 * Observable state for one vertical guide line: a horizontal position, start and end coordinates
 * along the line, and Reference and Target points. Each setter follows one sequence when the value
 * really changes: it stores the value, calls a protected virtual hook, calls the inherited
 * NotifyPropertyChanged with the property's name, then raises a typed event with the old and new
 * values. Equal assignments are ignored. No property depends on another, and nothing here computes
 * any of them.
 */
using SellaNex.MVVM.ViewModel.TreeViewModel;
using System.Windows;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Composer.Extension.DotNet.Alignment
{
    public class VerticalAlignmentLineVM : IFWTreeViewModel
    {
        #region Properties
        /// <summary>
        /// Backing value for HorizontalPosition; it is 0.0 until first set.
        /// </summary>
        protected double m_refHorizontalPosition;
        public double HorizontalPosition
        {
            get { return this.m_refHorizontalPosition; }
            set
            {
                // The old value is captured before the overwrite so the hook and the event receive
                // both ends of the change, for example old 40.0 and new 12.0.
                double refOldValue = this.m_refHorizontalPosition;
                // The comparison is exact: setting 12.0 and then 12.0 again fires nothing, but NaN
                // always compares unequal and so fires every time.
                if (this.m_refHorizontalPosition != value)
                {
                    this.m_refHorizontalPosition = value;
                    // Overrides run before any outside listener is told, so a subclass can react
                    // to the new value first.
                    this.HandleHorizontalPositionChanged(refOldValue, this.m_refHorizontalPosition);
                    this.NotifyPropertyChanged("HorizontalPosition");
                    this.RaiseHorizontalPositionChanged(refOldValue, this.m_refHorizontalPosition);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<double> HorizontalPositionChanged;
        protected void RaiseHorizontalPositionChanged(double refOldValue, double refNewValue)
        {
            // Raising is skipped when nothing has subscribed, because the event field is then
            // null.
            if (this.HorizontalPositionChanged != null) this.HorizontalPositionChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
        }
        /// <summary>
        /// Does nothing here; a subclass overrides it to react to position changes.
        /// </summary>
        protected virtual void HandleHorizontalPositionChanged(double refOldValue, double refNewValue) { }

        protected double m_refVerticalLineStart;
        public double VerticalLineStart
        {
            get { return this.m_refVerticalLineStart; }
            set
            {
                double refOldValue = this.m_refVerticalLineStart;
                // No ordering is enforced between VerticalLineStart and VerticalLineEnd, so either
                // may be set to any double, including one past the other.
                if (this.m_refVerticalLineStart != value)
                {
                    this.m_refVerticalLineStart = value;
                    this.HandleVerticalLineStartChanged(refOldValue, this.m_refVerticalLineStart);
                    this.NotifyPropertyChanged("VerticalLineStart");
                    this.RaiseVerticalLineStartChanged(refOldValue, this.m_refVerticalLineStart);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<double> VerticalLineStartChanged;
        protected void RaiseVerticalLineStartChanged(double refOldValue, double refNewValue)
        {
            if (this.VerticalLineStartChanged != null) this.VerticalLineStartChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
        }
        protected virtual void HandleVerticalLineStartChanged(double refOldValue, double refNewValue) { }

        protected double m_refVerticalLineEnd;
        public double VerticalLineEnd
        {
            get { return this.m_refVerticalLineEnd; }
            set
            {
                double refOldValue = this.m_refVerticalLineEnd;
                if (this.m_refVerticalLineEnd != value)
                {
                    this.m_refVerticalLineEnd = value;
                    this.HandleVerticalLineEndChanged(refOldValue, this.m_refVerticalLineEnd);
                    this.NotifyPropertyChanged("VerticalLineEnd");
                    // Notifications go out in a fixed order: the hook, then the name-based
                    // property change, then this typed event.
                    this.RaiseVerticalLineEndChanged(refOldValue, this.m_refVerticalLineEnd);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<double> VerticalLineEndChanged;
        protected void RaiseVerticalLineEndChanged(double refOldValue, double refNewValue)
        {
            if (this.VerticalLineEndChanged != null) this.VerticalLineEndChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
        }
        protected virtual void HandleVerticalLineEndChanged(double refOldValue, double refNewValue) { }

        /// <summary>
        /// Reference begins at Point (0,0); because Point is a struct, the setter's old value is a
        /// separate copy that the write does not change.
        /// </summary>
        protected Point m_refReference = new Point();
        public Point Reference
        {
            get { return this.m_refReference; }
            set
            {
                Point refOldValue = this.m_refReference;
                // Point comparison is by X and Y: (2,7) to (2,7) is no change, while (2,7) to
                // (3,7) is.
                if (this.m_refReference != value)
                {
                    this.m_refReference = value;
                    this.HandleReferenceChanged(refOldValue, this.m_refReference);
                    this.NotifyPropertyChanged("Reference");
                    this.RaiseReferenceChanged(refOldValue, this.m_refReference);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<Point> ReferenceChanged;
        protected void RaiseReferenceChanged(Point refOldValue, Point refNewValue)
        {
            if (this.ReferenceChanged != null) this.ReferenceChanged(this, new IFWPropertyChangedEventArgs<Point>(refOldValue, refNewValue));
        }
        /// <summary>
        /// Empty hook for subclasses, called with the old and new Reference points.
        /// </summary>
        protected virtual void HandleReferenceChanged(Point refOldValue, Point refNewValue) { }

        protected Point m_refTarget = new Point();
        public Point Target
        {
            get { return this.m_refTarget; }
            set
            {
                Point refOldValue = this.m_refTarget;
                // Uses the same change test as Reference; Target is stored and notified
                // independently.
                if (this.m_refTarget != value)
                {
                    this.m_refTarget = value;
                    this.HandleTargetChanged(refOldValue, this.m_refTarget);
                    this.NotifyPropertyChanged("Target");
                    this.RaiseTargetChanged(refOldValue, this.m_refTarget);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<Point> TargetChanged;
        protected void RaiseTargetChanged(Point refOldValue, Point refNewValue)
        {
            if (this.TargetChanged != null) this.TargetChanged(this, new IFWPropertyChangedEventArgs<Point>(refOldValue, refNewValue));
        }
        protected virtual void HandleTargetChanged(Point refOldValue, Point refNewValue) { }
        #endregion
    }
}
