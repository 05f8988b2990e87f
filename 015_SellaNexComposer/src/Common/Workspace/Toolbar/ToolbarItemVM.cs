/*
 * Holds the shared, bindable state of a toolbar entry: its position, width and width limits,
 * alignment, tooltip text, and the commands that show and hide the tooltip. Every property setter
 * runs the same pipeline. A virtual Validate…Change decides whether the new value is accepted,
 * then the backing field is updated and a virtual Handle…Changed hook runs. After that,
 * NotifyPropertyChanged is called with the property name, and last a typed …Changed event carries
 * the old and new values. Subclasses shape behaviour through those two hooks, the optional Load
 * method and the protected backing fields.
 */
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;
using System.Windows;

namespace SellaNex.Composer.Common.Workspace.Toolbar
{
    /// <summary>
    /// Base type for <b>VM</b> of items located in a toolbar.
    /// </summary>
    public abstract class ToolbarItemVM : IFWViewModel
    {
        #region Index

        /// <summary>
        /// Gets or sets the element index in the toolbar
        /// </summary>
        public int Index
        {
            get
            {
                return m_refIndex;
            }
            set
            {
                // The previous value is captured before assignment so that both the hook and the
                // event can still report it once the field has been overwritten.
                var refOldValue = m_refIndex;

                // With the default rule, setting Index from 3 to 3 returns false and the whole
                // block is skipped, notifications included. Setting it from 3 to 5 passes.
                if (ValidateIndexChange(refOldValue, value))
                {
                    m_refIndex = value;

                    // The hook runs after the field is stored but before any notification. A
                    // subclass can therefore update related state before listeners observe the
                    // change.
                    HandleIndexChanged(refOldValue, m_refIndex);

                    // The property name is passed as a string literal, so renaming the property
                    // means updating this text too.
                    NotifyPropertyChanged("Index");
                    // The typed event is raised last and receives both values, for example (3, 5)
                    // in the trace above.
                    RaiseIndexChanged(refOldValue, m_refIndex);
                }
            }
        }

        /// <summary>
        /// Raised when the binded <see cref="Index"/> property changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<int> IndexChanged;

        /// <summary>
        /// Invokes IndexChanged with this item as sender, or does nothing when no handler is
        /// attached. It is protected so subclasses can raise it outside the setter.
        /// </summary>
        protected void RaiseIndexChanged(int refOldValue, int refNewValue)
        {
            if (null != IndexChanged)
            {
                IndexChanged(this, new IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// The default accepts any value that differs from the current one. There is no range
        /// check, so negative indexes are stored. An override that returns false leaves the field
        /// untouched and raises nothing.
        /// </summary>
        protected virtual bool ValidateIndexChange(int refOldValue, int refRequestedValue)
        {
            if (refOldValue == refRequestedValue)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Empty extension point called between storing the new value and notifying listeners.
        /// </summary>
        protected virtual void HandleIndexChanged(int refOldValue, int refNewValue)
        {
        }

        #endregion

        #region Width

        /// <summary>
        /// Gets or sets the item width
        /// </summary>
        public GridLength Width
        {
            get
            {
                return m_refWidth;
            }
            set
            {
                // Same pipeline as Index: capture old value, validate, store, hook, generic
                // notification, typed event.
                var refOldValue = m_refWidth;

                // GridLength equality compares both the number and the unit type. Going from Auto
                // to a star length of 1 counts as a change, even though Auto also carries the
                // number 1.
                if (ValidateWidthChange(refOldValue, value))
                {
                    m_refWidth = value;

                    HandleWidthChanged(refOldValue, m_refWidth);

                    NotifyPropertyChanged("Width");
                    RaiseWidthChanged(refOldValue, m_refWidth);
                }
            }
        }

        /// <summary>
        /// Raised when the binded <see cref="Width"/> property changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<GridLength> WidthChanged;

        /// <summary>
        /// Raises WidthChanged with the old and new GridLength, or does nothing when there are no
        /// subscribers.
        /// </summary>
        protected void RaiseWidthChanged(GridLength refOldValue, GridLength refNewValue)
        {
            if (null != WidthChanged)
            {
                WidthChanged(this, new IFWPropertyChangedEventArgs<GridLength>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Override to veto width changes, for example to reject star sizing. Returning false keeps
        /// the current width and suppresses both notifications.
        /// </summary>
        protected virtual bool ValidateWidthChange(GridLength refOldValue, GridLength refRequestedValue)
        {
            if (refOldValue == refRequestedValue)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Empty hook that subclasses can use to react to a width change before listeners are told.
        /// </summary>
        protected virtual void HandleWidthChanged(GridLength refOldValue, GridLength refNewValue)
        {
        }

        #endregion

        #region MinWidth

        /// <summary>
        /// Gets or sets the item minimum width
        /// </summary>
        public double MinWidth
        {
            get
            {
                return m_refMinWidth;
            }
            set
            {
                var refOldValue = m_refMinWidth;

                // The comparison uses double equality, and NaN never equals itself. Assigning NaN
                // while the field already holds NaN still passes validation and raises both
                // notifications every time.
                if (ValidateMinWidthChange(refOldValue, value))
                {
                    m_refMinWidth = value;

                    HandleMinWidthChanged(refOldValue, m_refMinWidth);

                    NotifyPropertyChanged("MinWidth");
                    RaiseMinWidthChanged(refOldValue, m_refMinWidth);
                }
            }
        }

        /// <summary>
        /// Raised when the binded <see cref="MinWidth"/> property changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> MinWidthChanged;

        /// <summary>
        /// Raises MinWidthChanged when at least one handler is attached.
        /// </summary>
        protected void RaiseMinWidthChanged(double refOldValue, double refNewValue)
        {
            if (null != MinWidthChanged)
            {
                MinWidthChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Nothing here relates MinWidth to MaxWidth. A minimum of 200 with a maximum of 100 is
        /// accepted unless an override rejects it.
        /// </summary>
        protected virtual bool ValidateMinWidthChange(double refOldValue, double refRequestedValue)
        {
            if (refOldValue == refRequestedValue)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Empty hook run after the new minimum is stored.
        /// </summary>
        protected virtual void HandleMinWidthChanged(double refOldValue, double refNewValue)
        {
        }

        #endregion

        #region MaxWidth

        /// <summary>
        /// Gets or sets the item maximum width
        /// </summary>
        public double MaxWidth
        {
            get
            {
                return m_refMaxWidth;
            }
            set
            {
                var refOldValue = m_refMaxWidth;

                // Same pipeline as MinWidth, with the same NaN behaviour in the equality check.
                if (ValidateMaxWidthChange(refOldValue, value))
                {
                    m_refMaxWidth = value;

                    HandleMaxWidthChanged(refOldValue, m_refMaxWidth);

                    NotifyPropertyChanged("MaxWidth");
                    RaiseMaxWidthChanged(refOldValue, m_refMaxWidth);
                }
            }
        }

        /// <summary>
        /// Raised when the binded <see cref="MaxWidth"/> property changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> MaxWidthChanged;

        /// <summary>
        /// Raises MaxWidthChanged when at least one handler is attached.
        /// </summary>
        protected void RaiseMaxWidthChanged(double refOldValue, double refNewValue)
        {
            if (null != MaxWidthChanged)
            {
                MaxWidthChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// The default accepts any differing value, including values below MinWidth or resetting to
        /// positive infinity.
        /// </summary>
        protected virtual bool ValidateMaxWidthChange(double refOldValue, double refRequestedValue)
        {
            if (refOldValue == refRequestedValue)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Empty hook run after the new maximum is stored.
        /// </summary>
        protected virtual void HandleMaxWidthChanged(double refOldValue, double refNewValue)
        {
        }

        #endregion

        #region HorizontalAlignment

        /// <summary>
        /// Gets or sets the item alignment;
        /// considered when the item belongs to a toolbar with horizontal layout,
        /// but not yet with vertical layout.
        /// </summary>
        public HorizontalAlignment HorizontalAlignment
        {
            get
            {
                return m_refHorizontalAlignment;
            }
            set
            {
                var refOldValue = m_refHorizontalAlignment;

                // Enum values compare by their underlying numbers, so only an actual switch of
                // alignment gets past validation.
                if (ValidateHorizontalAlignmentChange(refOldValue, value))
                {
                    m_refHorizontalAlignment = value;

                    HandleHorizontalAlignmentChanged(refOldValue, m_refHorizontalAlignment);

                    NotifyPropertyChanged("HorizontalAlignment");
                    RaiseHorizontalAlignmentChanged(refOldValue, m_refHorizontalAlignment);
                }
            }
        }

        /// <summary>
        /// Raised when the binded <see cref="HorizontalAlignment"/> property changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<HorizontalAlignment> HorizontalAlignmentChanged;

        /// <summary>
        /// Raises HorizontalAlignmentChanged with old and new alignment when handlers are attached.
        /// </summary>
        protected void RaiseHorizontalAlignmentChanged(HorizontalAlignment refOldValue, HorizontalAlignment refNewValue)
        {
            if (null != HorizontalAlignmentChanged)
            {
                HorizontalAlignmentChanged(this, new IFWPropertyChangedEventArgs<HorizontalAlignment>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Override to refuse alignments a particular item cannot honour. A false result leaves the
        /// current alignment in place.
        /// </summary>
        protected virtual bool ValidateHorizontalAlignmentChange(HorizontalAlignment refOldValue, HorizontalAlignment refRequestedValue)
        {
            if (refOldValue == refRequestedValue)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Empty hook run after the new alignment is stored.
        /// </summary>
        protected virtual void HandleHorizontalAlignmentChanged(HorizontalAlignment refOldValue, HorizontalAlignment refNewValue)
        {
        }

        #endregion

        #region Tooltip

        /// <summary>
        /// Gets or sets the item tooltip message;
        /// if null or empty, no tooltip is displayed
        /// </summary>
        public string Tooltip
        {
            get
            {
                return m_refTooltip;
            }
            set
            {
                var refOldValue = m_refTooltip;

                // String equality compares content. Assigning an equal but separate string
                // instance is ignored. Null and the empty string differ, so switching between them
                // does notify, even though neither shows a tooltip.
                if (ValidateTooltipChange(refOldValue, value))
                {
                    m_refTooltip = value;

                    HandleTooltipChanged(refOldValue, m_refTooltip);

                    NotifyPropertyChanged("Tooltip");
                    RaiseTooltipChanged(refOldValue, m_refTooltip);
                }
            }
        }

        /// <summary>
        /// Raised when the binded <see cref="Tooltip"/> property changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> TooltipChanged;

        /// <summary>
        /// Raises TooltipChanged with old and new text when handlers are attached.
        /// </summary>
        protected void RaiseTooltipChanged(string refOldValue, string refNewValue)
        {
            if (null != TooltipChanged)
            {
                TooltipChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Override to normalise or veto tooltip changes, for example to treat null and empty as
        /// the same value.
        /// </summary>
        protected virtual bool ValidateTooltipChange(string refOldValue, string refRequestedValue)
        {
            if (refOldValue == refRequestedValue)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Empty hook run after the new tooltip text is stored.
        /// </summary>
        protected virtual void HandleTooltipChanged(string refOldValue, string refNewValue)
        {
        }

        #endregion

        #region ShowTooltipCommand

        /// <summary>
        /// Gets the command that must be executed to show the item tooltip.
        /// May be <b>null</b>.
        /// </summary>
        /// <remarks>
        /// The property can be set by sub-classes, before or after initialization through <see cref="Load"/> (which is optional).
        /// </remarks>
        public IFWDelegateCommand ShowTooltipCommand
        {
            get
            {
                return m_refShowTooltipCommand;
            }
            set
            {
                var refOldValue = m_refShowTooltipCommand;

                // The command type is an interface, so the comparison is by reference. A new
                // command instance counts as a change even if it behaves like the old one.
                if (ValidateShowTooltipCommandChange(refOldValue, value))
                {
                    m_refShowTooltipCommand = value;

                    HandleShowTooltipCommandChanged(refOldValue, m_refShowTooltipCommand);

                    NotifyPropertyChanged("ShowTooltipCommand");
                    RaiseShowTooltipCommandChanged(refOldValue, m_refShowTooltipCommand);
                }
            }
        }

        /// <summary>
        /// Raised when the binded <see cref="ShowTooltipCommand"/> property changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWDelegateCommand> ShowTooltipCommandChanged;

        /// <summary>
        /// Raises ShowTooltipCommandChanged when handlers are attached; either value may be null.
        /// </summary>
        protected void RaiseShowTooltipCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
            if (null != ShowTooltipCommandChanged)
            {
                ShowTooltipCommandChanged(this, new IFWPropertyChangedEventArgs<IFWDelegateCommand>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// The default rejects only re-assigning the same instance; null-to-null is also rejected.
        /// </summary>
        protected virtual bool ValidateShowTooltipCommandChange(IFWDelegateCommand refOldValue, IFWDelegateCommand refRequestedValue)
        {
            if (refOldValue == refRequestedValue)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Empty hook run after the new show command is stored, for example to attach to or detach
        /// from the old and new commands.
        /// </summary>
        protected virtual void HandleShowTooltipCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
        }

        #endregion

        #region HideTooltipCommand

        /// <summary>
        /// Gets the command that must be executed to hide the item tooltip.
        /// May be <b>null</b>.
        /// </summary>
        /// <remarks>
        /// The property can be set by sub-classes, before or after initialization through <see cref="Load"/> (which is optional).
        /// </remarks>
        public IFWDelegateCommand HideTooltipCommand
        {
            get
            {
                return m_refHideTooltipCommand;
            }
            set
            {
                var refOldValue = m_refHideTooltipCommand;

                // Reference comparison as for ShowTooltipCommand; setting it to null from a
                // non-null command is accepted and notified.
                if (ValidateHideTooltipCommandChange(refOldValue, value))
                {
                    m_refHideTooltipCommand = value;

                    HandleHideTooltipCommandChanged(refOldValue, m_refHideTooltipCommand);

                    NotifyPropertyChanged("HideTooltipCommand");
                    RaiseHideTooltipCommandChanged(refOldValue, m_refHideTooltipCommand);
                }
            }
        }

        /// <summary>
        /// Raised when the binded <see cref="HideTooltipCommand"/> property changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWDelegateCommand> HideTooltipCommandChanged;

        /// <summary>
        /// Raises HideTooltipCommandChanged when handlers are attached; either value may be null.
        /// </summary>
        protected void RaiseHideTooltipCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
            if (null != HideTooltipCommandChanged)
            {
                HideTooltipCommandChanged(this, new IFWPropertyChangedEventArgs<IFWDelegateCommand>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// The default rejects only re-assigning the same instance or null over null.
        /// </summary>
        protected virtual bool ValidateHideTooltipCommandChange(IFWDelegateCommand refOldValue, IFWDelegateCommand refRequestedValue)
        {
            if (refOldValue == refRequestedValue)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Empty hook run after the new hide command is stored.
        /// </summary>
        protected virtual void HandleHideTooltipCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
        }

        #endregion

        /// <summary>
        /// Initializes the new instance of the type.
        /// </summary>
        protected ToolbarItemVM()
        {
        }

        /// <summary>
        /// The base does nothing with the services locator. Subclasses override it to obtain their
        /// dependencies. Because it is optional, the properties above must work whether or not it
        /// has been called.
        /// </summary>
        public virtual void Load(IIFWServicesLocator services)
        {
        }

        /// <summary>
        /// Protected backing fields. A subclass that writes them directly bypasses validation, the
        /// Handle hooks and both notifications, so bound views and event subscribers will not see
        /// the change.
        /// </summary>
        protected int m_refIndex;

        /// <summary>
        /// Auto width lets the item size to its content until a width is assigned.
        /// </summary>
        protected GridLength m_refWidth = GridLength.Auto;
        /// <summary>
        /// A minimum of 0 paired with the infinite maximum below leaves the width unconstrained by
        /// default.
        /// </summary>
        protected double m_refMinWidth;
        protected double m_refMaxWidth = double.PositiveInfinity;

        /// <summary>
        /// Stretch is the starting alignment; per the property's documentation it only takes effect
        /// in a horizontal toolbar.
        /// </summary>
        protected HorizontalAlignment m_refHorizontalAlignment = HorizontalAlignment.Stretch;

        /// <summary>
        /// Starts as null, which by the Tooltip documentation means no tooltip is shown.
        /// </summary>
        protected string m_refTooltip;
        /// <summary>
        /// Both tooltip commands start as null and stay so unless a subclass assigns them, so
        /// consumers must handle a missing command.
        /// </summary>
        protected IFWDelegateCommand m_refShowTooltipCommand;
        protected IFWDelegateCommand m_refHideTooltipCommand;
    }
}
