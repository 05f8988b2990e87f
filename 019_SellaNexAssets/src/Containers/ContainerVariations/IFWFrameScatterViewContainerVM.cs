/*
 * View model for a frame-style scatter view container whose border has one overall thickness and
 * four per-side thicknesses. Setting Thickness copies the value into all four sides through
 * HandleThicknessChanged, so each side raises its own notification and event before Thickness
 * does. Setting a side on its own leaves Thickness untouched. Every property here follows the same
 * sequence: compare the old and new values, store the new one, call NotifyPropertyChanged, then
 * raise its typed changed event with both values. The constructor sets the base container to hold
 * many objects in one container and to show flat buttons.
 */
using System;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Containers.ContainerFamilies;
using SellaNex.Assets.Containers.Variations;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.Maths;

namespace SellaNex.Assets.Containers.ContainerVariations
{

/// <summary>
/// Frame variation for <see cref="IIFWScatterViewContainer"/>
/// </summary>
[IFWContainerDefinitionAttribute(
    Name = "Frame scatter view container",
    Family = typeof(IIFWScatterViewContainerFamily),
    Variation = typeof(IIFWFrameContainerVariation))]
[IFWComposerAttribute(DisplayedName = "Frame", IsBrowsable = false)]
public class IFWFrameScatterViewContainerVM : IFWAbstractManipulableScatterViewContainerVM, IIFWFrameContainerVariation
{
    #region Attributes

    /// <summary>
    /// All five thickness fields start at 50, so the overall value and the four sides agree until a
    /// side is set on its own.
    /// </summary>
    protected double m_refThickness = 50.0;
    protected double m_dTopThickness = 50.0;
    protected double m_dBottomThickness = 50.0;
    protected double m_dLeftThickness = 50.0;
    protected double m_dRightThickness = 50.0;
    /// <summary>
    /// Defaults to true; only this class or a subclass can change it, through the protected setter
    /// of CaptureTouchesWhenIsActive.
    /// </summary>
    protected Boolean m_bCaptureTouchesWhenIsActive = true;

    #endregion

    #region Accessors

    #region Thickness

    public event IFWPropertyChangedEventHandler<Double> ThicknessChanged;

    /// <summary>
    /// The range attribute limits the value to 0 to 100 only in the composer; the setter itself
    /// accepts any double it is given.
    /// </summary>
    [IFWViewModelInterfacePropertyAttribute]
    [IFWComposerAttribute(Description = "Indicates border thickness of the frame", DisplayedName = "Border thickness",
        Category = "Frame appearance", IsBrowsable = true)]
    [IFWComposerRangeConstraintAttribute(Min = 0, Max = 100, Precision = 1)]
    public Double Thickness
    {
        get { return this.m_refThickness; }
        set
        {
            Double oldValue = this.m_refThickness;

            // Check if the change should be done
            if (this.ValidateThicknessChange(oldValue, value))
            {
                this.m_refThickness = value;

                // Runs before NotifyPropertyChanged, so going from 50 to 20 lets listeners see
                // four side changes from 50 to 20 before the Thickness notification arrives.
                this.HandleThicknessChanged(oldValue, this.m_refThickness);

                this.NotifyPropertyChanged("Thickness");

                // Raised last, when the field already holds the new value, so handlers reading
                // Thickness get the same value as the event args.
                this.RaiseThicknessChanged(oldValue, this.m_refThickness);
            }
        }
    }

    protected void RaiseThicknessChanged(Double refOldValue, Double refNewValue)
    {
        if (ThicknessChanged != null)
        {
            ThicknessChanged(this, new IFWPropertyChangedEventArgs<Double>(refOldValue, refNewValue));
        }
    }

    /// <summary>
    /// Uses exact equality, unlike the side setters, which use IFWMathHelper.Equal; subclasses can
    /// override it to reject other values. The sides are not part of this check, so after
    /// TopThickness is set to 10, setting Thickness to its current 50 is rejected and the top side
    /// stays at 10.
    /// </summary>
    protected virtual bool ValidateThicknessChange(double refOldValue, double refRequestedValue)
    {
        return refOldValue != refRequestedValue;
    }

    /// <summary>
    /// Virtual so subclasses can spread the overall value differently; each assignment goes through
    /// a side setter, which does nothing for a side already equal to the new value.
    /// </summary>
    protected virtual void HandleThicknessChanged(Double refOldValue, Double refNewValue)
    {
        this.TopThickness = refNewValue;
        this.BottomThickness = refNewValue;
        this.LeftThickness = refNewValue;
        this.RightThickness = refNewValue;
    }

    #endregion

    #region TopThickness

    public event IFWPropertyChangedEventHandler<Double> TopThicknessChanged;

    [IFWViewModelInterfacePropertyAttribute]
    [IFWComposerAttribute(DisplayedName = "Top border thickness", IsBrowsable = false, Category = "Frame appearance")]
    [IFWComposerRangeConstraintAttribute(Min = 0, Max = 100, Precision = 1)]
    public Double TopThickness
    {
        get { return this.m_dTopThickness; }
        set
        {
            // IFWMathHelper.Equal decides equality below, so a value it treats as equal to the
            // current one changes nothing and raises no notification or event.
            Double oldValue = this.m_dTopThickness;

            // Check if the change should be done
            if (IFWMathHelper.Equal(m_dTopThickness, value) == false)
            {
                this.m_dTopThickness = value;

                this.NotifyPropertyChanged("TopThickness");

                this.RaiseTopThicknessChanged(oldValue, this.m_dTopThickness);
            }
        }
    }

    /// <summary>
    /// Passes this view model as sender with the old and new values; nothing happens when no
    /// handler is attached.
    /// </summary>
    protected void RaiseTopThicknessChanged(Double refOldValue, Double refNewValue)
    {
        if (TopThicknessChanged != null)
        {
            TopThicknessChanged(this, new IFWPropertyChangedEventArgs<Double>(refOldValue, refNewValue));
        }
    }

    #endregion

    #region BottomThickness

    public event IFWPropertyChangedEventHandler<Double> BottomThicknessChanged;

    [IFWViewModelInterfacePropertyAttribute]
    [IFWComposerAttribute(DisplayedName = "Bottom border thickness", IsBrowsable = false, Category = "Frame appearance")]
    [IFWComposerRangeConstraintAttribute(Min = 0, Max = 100, Precision = 1)]
    public Double BottomThickness
    {
        get { return this.m_dBottomThickness; }
        set
        {
            // Same compare, store, notify, raise sequence as TopThickness, for the bottom side.
            Double oldValue = this.m_dBottomThickness;

            // Check if the change should be done
            if (IFWMathHelper.Equal(m_dBottomThickness, value) == false)
            {
                this.m_dBottomThickness = value;

                this.NotifyPropertyChanged("BottomThickness");

                this.RaiseBottomThicknessChanged(oldValue, this.m_dBottomThickness);
            }
        }
    }

    protected void RaiseBottomThicknessChanged(Double refOldValue, Double refNewValue)
    {
        if (BottomThicknessChanged != null)
        {
            BottomThicknessChanged(this, new IFWPropertyChangedEventArgs<Double>(refOldValue, refNewValue));
        }
    }

    #endregion

    #region LeftThickness

    public event IFWPropertyChangedEventHandler<Double> LeftThicknessChanged;

    [IFWViewModelInterfacePropertyAttribute]
    [IFWComposerAttribute(DisplayedName = "Left border thickness", IsBrowsable = false, Category = "Frame appearance")]
    [IFWComposerRangeConstraintAttribute(Min = 0, Max = 100, Precision = 1)]
    public Double LeftThickness
    {
        get { return this.m_dLeftThickness; }
        set
        {
            // Same sequence as TopThickness, for the left side.
            Double oldValue = this.m_dLeftThickness;

            // Check if the change should be done
            if (IFWMathHelper.Equal(m_dLeftThickness, value) == false)
            {
                this.m_dLeftThickness = value;

                this.NotifyPropertyChanged("LeftThickness");

                this.RaiseLeftThicknessChanged(oldValue, this.m_dLeftThickness);
            }
        }
    }

    protected void RaiseLeftThicknessChanged(Double refOldValue, Double refNewValue)
    {
        if (LeftThicknessChanged != null)
        {
            LeftThicknessChanged(this, new IFWPropertyChangedEventArgs<Double>(refOldValue, refNewValue));
        }
    }

    #endregion

    #region RightThickness

    public event IFWPropertyChangedEventHandler<Double> RightThicknessChanged;

    [IFWViewModelInterfacePropertyAttribute]
    [IFWComposerAttribute(DisplayedName = "Right border thickness", IsBrowsable = false, Category = "Frame appearance")]
    [IFWComposerRangeConstraintAttribute(Min = 0, Max = 100, Precision = 1)]
    public Double RightThickness
    {
        get { return this.m_dRightThickness; }
        set
        {
            // Same sequence as TopThickness, for the right side.
            Double oldValue = this.m_dRightThickness;

            // Check if the change should be done
            if (IFWMathHelper.Equal(m_dRightThickness, value) == false)
            {
                this.m_dRightThickness = value;

                this.NotifyPropertyChanged("RightThickness");

                this.RaiseRightThicknessChanged(oldValue, this.m_dRightThickness);
            }
        }
    }

    protected void RaiseRightThicknessChanged(Double refOldValue, Double refNewValue)
    {
        if (RightThicknessChanged != null)
        {
            RightThicknessChanged(this, new IFWPropertyChangedEventArgs<Double>(refOldValue, refNewValue));
        }
    }

    #endregion

    #region ShowHandles

    /// <summary>
    /// Defaults to false, so handles are hidden until ShowHandles is set to true.
    /// </summary>
    protected bool m_bShowHandles;

    public event IFWPropertyChangedEventHandler<bool> ShowHandlesChanged;

    [IFWViewModelInterfacePropertyAttribute]
    [IFWComposerAttribute(DisplayedName = "Show Handles", IsBrowsable = true, Category = "Frame appearance")]
    public bool ShowHandles
    {
        get { return m_bShowHandles; }
        set
        {
            bool oldValue = m_bShowHandles;

            // Plain boolean comparison; assigning the current value raises neither the
            // notification nor the event.
            if (m_bShowHandles != value)
            {
                m_bShowHandles = value;
                
                this.NotifyPropertyChanged("ShowHandles");
                this.RaiseShowHandlesChanged(oldValue, m_bShowHandles);
            }
        }
    }

    protected void RaiseShowHandlesChanged(bool refOldValue, bool refNewValue)
    {
        if (ShowHandlesChanged != null)
        {
            ShowHandlesChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }
    }

    #endregion

    #region CaptureTouchesWhenIsActive

    /// <summary>
    /// Unlike the other properties, changing this raises no notification and no event.
    /// </summary>
    public Boolean CaptureTouchesWhenIsActive {
        get { return this.m_bCaptureTouchesWhenIsActive; }
        protected set { this.m_bCaptureTouchesWhenIsActive = value; }
    }

    #endregion

    #endregion
    #region Constructor(s)
    /// <summary>
    /// The base constructor runs first, so these two settings take effect after any value it
    /// assigns.
    /// </summary>
    public IFWFrameScatterViewContainerVM()
        : base()
    {
        ContainerContentRelation = ContainerContentRelations.ManyObjectIntoOneContainer;
        DisplayButtonsFlat = true;
    }

    #endregion
}
}
