/*
 * Holds the geometry of one horizontal guide line as observable state: a vertical position, start
 * and end coordinates along the line, and Reference and Target points. Every property uses the
 * same setter sequence, so a write that changes the stored value runs an overridable hook, then
 * the inherited NotifyPropertyChanged with the property name, then a typed event carrying the old
 * and new values. Writing an equal value does nothing at all. The five properties are independent,
 * and no setter reads or adjusts another.
 */
using System.Windows;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Composer.Extension.DotNet.Alignment
{
    public class HorizontalAlignmentLineVM : IFWTreeViewModel
    {
        #region Properties
        /// <summary>
        /// Backing value for VerticalPosition; it starts at 0.0, so assigning 0.0 to a fresh
        /// instance fires no notifications.
        /// </summary>
        protected double m_refVerticalPosition;
        public double VerticalPosition
        {
            get { return this.m_refVerticalPosition; }
            set
            {
                // The old value is captured before the write so that both the hook and the typed
                // event can report the transition, for example 10.0 to 25.5.
                double refOldValue = this.m_refVerticalPosition;
                // This is plain double inequality, so assigning NaN counts as a change every time,
                // because NaN never equals itself.
                if (this.m_refVerticalPosition != value)
                {
                    this.m_refVerticalPosition = value;
                    // The hook runs after the field is updated but before any listener hears of
                    // it, so an override sees the new value first.
                    this.HandleVerticalPositionChanged(refOldValue, this.m_refVerticalPosition);
                    this.NotifyPropertyChanged("VerticalPosition");
                    // The typed event fires last, after the name-based notification, with the same
                    // old and new values the hook received.
                    this.RaiseVerticalPositionChanged(refOldValue, this.m_refVerticalPosition);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<double> VerticalPositionChanged;
        protected void RaiseVerticalPositionChanged(double refOldValue, double refNewValue)
        {
            // When nothing has subscribed, the event field is null and raising is skipped.
            if (this.VerticalPositionChanged != null) this.VerticalPositionChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
        }
        /// <summary>
        /// Empty by default; a subclass overrides it to react to a position change.
        /// </summary>
        protected virtual void HandleVerticalPositionChanged(double refOldValue, double refNewValue) { }

        protected double m_refHorizontalLineStart;
        public double HorizontalLineStart
        {
            get { return this.m_refHorizontalLineStart; }
            set
            {
                double refOldValue = this.m_refHorizontalLineStart;
                // Start and End are each checked only against their own previous value, so nothing
                // stops Start from exceeding End.
                if (this.m_refHorizontalLineStart != value)
                {
                    this.m_refHorizontalLineStart = value;
                    this.HandleHorizontalLineStartChanged(refOldValue, this.m_refHorizontalLineStart);
                    this.NotifyPropertyChanged("HorizontalLineStart");
                    this.RaiseHorizontalLineStartChanged(refOldValue, this.m_refHorizontalLineStart);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<double> HorizontalLineStartChanged;
        protected void RaiseHorizontalLineStartChanged(double refOldValue, double refNewValue)
        {
            if (this.HorizontalLineStartChanged != null) this.HorizontalLineStartChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
        }
        protected virtual void HandleHorizontalLineStartChanged(double refOldValue, double refNewValue) { }

        protected double m_refHorizontalLineEnd;
        public double HorizontalLineEnd
        {
            get { return this.m_refHorizontalLineEnd; }
            set
            {
                double refOldValue = this.m_refHorizontalLineEnd;
                if (this.m_refHorizontalLineEnd != value)
                {
                    this.m_refHorizontalLineEnd = value;
                    this.HandleHorizontalLineEndChanged(refOldValue, this.m_refHorizontalLineEnd);
                    this.NotifyPropertyChanged("HorizontalLineEnd");
                    this.RaiseHorizontalLineEndChanged(refOldValue, this.m_refHorizontalLineEnd);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<double> HorizontalLineEndChanged;
        protected void RaiseHorizontalLineEndChanged(double refOldValue, double refNewValue)
        {
            if (this.HorizontalLineEndChanged != null) this.HorizontalLineEndChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
        }
        protected virtual void HandleHorizontalLineEndChanged(double refOldValue, double refNewValue) { }

        /// <summary>
        /// Point is a value type, so the old value held in the setter is a separate copy; the
        /// default is (0,0).
        /// </summary>
        protected Point m_refReference = new Point();
        public Point Reference
        {
            get { return this.m_refReference; }
            set
            {
                Point refOldValue = this.m_refReference;
                // Point equality compares X and Y, so moving from (5,3) to (5,4) counts as a
                // change, while assigning (5,3) again does not.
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
        protected virtual void HandleReferenceChanged(Point refOldValue, Point refNewValue) { }

        protected Point m_refTarget = new Point();
        public Point Target
        {
            get { return this.m_refTarget; }
            set
            {
                Point refOldValue = this.m_refTarget;
                // Target uses the same change test as Reference, and it is stored and notified
                // independently of the other properties.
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
