/*
 * Keeps an asset grid view's property panel consistent with its Orientation value. Initialize
 * looks up the Orientation, Rows, Columns, Scroll direction and Fill direction properties,
 * subscribes to Orientation changes, and runs UpdateOrientationDependencies once without copying
 * counts. On later orientation changes that method shows either the Rows or the Columns editor and
 * limits the scroll and fill direction editors to values that fit the axis. It also resets
 * directions that no longer fit and copies the count from the hidden property to the visible one.
 * Clear unsubscribes and drops every reference, after which updates do nothing.
 */
using System;
using System.Collections.Generic;

using SellaNex.MVVM.ViewModel.TreeViewModel;

using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Impactors;
using SellaNex.Composer.Utilities.Converters;
using SellaNex.Composer.Controls;


using SellaNex.Common;
using SellaNex.Composer.Extensibility.Helpers;

namespace SellaNex.Composer.Extension.DotNet.Impactors
{
    public class AssetGridViewEditionImpactor: ControlsPropertiesViewImpactor
    {
        #region Properties
        /// <summary>
        /// The only one of these five properties whose changes are observed. Any of the five can be
        /// null if the composite lacks that property, and each use checks for that.
        /// </summary>
        public DesignPropertyVM OrientationProperty
        {
            get;
            set;
        }

        public DesignPropertyVM RowsProperty
        {
            get;
            set;
        }

        public DesignPropertyVM ColumnsProperty
        {
            get;
            set;
        }

        public DesignPropertyVM ScrollDirectionProperty
        {
            get;
            set;
        }

        public DesignPropertyVM FillDirectionProperty
        {
            get;
            set;
        }
        #endregion

        #region Methods
        /// <summary>
        /// The lookups below read Composite, so base.Initialize is called first.
        /// </summary>
        public override void Initialize(DesignLocalCompositeVM refComposite, PropertiesViewVM refPropertiesView)
        {
            base.Initialize(refComposite, refPropertiesView);

            OrientationProperty = Composite.GetProperty("Visual", "Orientation");

            if (OrientationProperty != null)
            {
                OrientationProperty.ValueChanged += OnValueChanged_OrientationProperty;
            }

            RowsProperty = Composite.GetProperty("Visual", "Rows");
            ColumnsProperty = Composite.GetProperty("Visual", "Columns");
            ScrollDirectionProperty = Composite.GetProperty("Visual", "Scroll direction");
            FillDirectionProperty = Composite.GetProperty("Visual", "Fill direction");

            // Passing false applies visibility, allowed directions and direction resets for the
            // stored orientation without copying Rows into Columns or back, so opening the panel
            // keeps the saved counts.
            UpdateOrientationDependencies(false);
        }
        /// <summary>
        /// Once Composite is null, UpdateOrientationDependencies returns at once. The handler is
        /// also removed so the Orientation property no longer calls into this object.
        /// </summary>
        public override void Clear()
        {
            base.Clear();

            Composite = null;
            PropertiesView = null;

            if (OrientationProperty != null)
            {
                OrientationProperty.ValueChanged -= OnValueChanged_OrientationProperty;
                OrientationProperty = null;
            }

            RowsProperty = null;
            ColumnsProperty = null;
            ScrollDirectionProperty = null;
            FillDirectionProperty = null;
        }

        private void OnValueChanged_OrientationProperty(object sender, SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<DesignValueVM> args)
        {
            // Every Orientation change routes here with true, so counts are copied; the undo/redo
            // check inside decides whether anything happens.
            UpdateOrientationDependencies(true);
        }

        /// <summary>
        /// Skipped entirely during undo or redo so that replaying history produces no new property
        /// changes.
        /// </summary>
        protected void UpdateOrientationDependencies(bool bHasOrientationChanged = true)
        {
            if (Composite != null)
            {
                SellaNex.ServicesLocator.Interfaces.IIFWServicesLocator services = Composite.ServicesLocator;
                if (!UndoHelper.IsPerformingUndoRedo(services))
                {
                    // Starts a recording only when none is active. bRecorder remembers whether
                    // this call owns it, so only the owner stops it, and changes made inside an
                    // outer recording join that outer step.
                    bool bRecorder = false;
                    if (!UndoHelper.IsRecordingAction(services))
                    {
                        bRecorder = UndoHelper.TryStartActionRecording(services,"Update orientation dependencies");
                    }

                    if (OrientationProperty != null)
                    {
                        // Vertical takes the first branch; every other axis value takes the
                        // horizontal branch.
                        IFWAxis refAxis = (IFWAxis)OrientationProperty.CurrentValue;

                        // Editors are looked up by their own keys, separate from the property
                        // names used in Initialize. Nothing is shown, hidden or restricted unless
                        // both the Rows and Columns editors exist.
                        NamedValueViewVM refRowsEditor = PropertiesView.GetPropertyEditor("Rows");
                        NamedValueViewVM refColumnsEditor = PropertiesView.GetPropertyEditor("Columns");
                        NamedValueViewVM refScrollDirectionEditor = PropertiesView.GetPropertyEditor("ScrollDirection");
                        NamedValueViewVM refFillDirectionEditor = PropertiesView.GetPropertyEditor("FillDirection");

                        if (refRowsEditor != null && refColumnsEditor != null)
                        {
                            if (refAxis == IFWAxis.Vertical)
                            {
                                if (RowsProperty != null && ColumnsProperty != null)
                                {
                                    // Only on a real orientation change: a bound Columns value is
                                    // first replaced by its current value as an explicit value,
                                    // then Rows receives that same value. For example, 4 columns
                                    // become 4 rows, so the count carries over to the setting that
                                    // is now visible.
                                    if (bHasOrientationChanged)
                                    {
                                        if (ColumnsProperty.Value is DesignCompositeBindingValueVM)
                                        {
                                            ColumnsProperty.SetValue(new DesignExplicityValueVM(ColumnsProperty.CurrentValue));
                                        }
                                        RowsProperty.SetValue(new DesignExplicityValueVM(ColumnsProperty.CurrentValue));
                                    }
                                }

                                // In vertical orientation only the Rows editor is shown.
                                refRowsEditor.IsVisible = true;
                                refColumnsEditor.IsVisible = false;

                                if (refScrollDirectionEditor != null)
                                {
                                    EnumPropertyEditor refEditor = refScrollDirectionEditor.Editor as EnumPropertyEditor;

                                    // The scroll direction editor then offers only BottomToTop and
                                    // TopToBottom.
                                    refEditor.UpdateAllowedValues(new List<Enum> { IFWScrollDirection.BottomToTop, IFWScrollDirection.TopToBottom });

                                    if (ScrollDirectionProperty != null)
                                    {
                                        // A current value that is not an IFWScrollDirection, or is
                                        // not one of the two allowed values, is replaced by
                                        // BottomToTop; an allowed value is kept. For example,
                                        // switching to vertical with LeftToRight resets scrolling
                                        // to BottomToTop.
                                        bool bChangeValue = true;
                                        if (ScrollDirectionProperty.CurrentValue is IFWScrollDirection)
                                        {
                                            if ((IFWScrollDirection)ScrollDirectionProperty.CurrentValue == IFWScrollDirection.BottomToTop || (IFWScrollDirection)ScrollDirectionProperty.CurrentValue == IFWScrollDirection.TopToBottom)
                                            {
                                                bChangeValue = false;
                                            }
                                        }

                                        if (bChangeValue)
                                        {
                                            ScrollDirectionProperty.SetValue(new DesignExplicityValueVM(IFWScrollDirection.BottomToTop));
                                        }
                                    }                                    
                                }

                                if (refFillDirectionEditor != null)
                                {
                                    EnumPropertyEditor refEditor = refFillDirectionEditor.Editor as EnumPropertyEditor;

                                    // Fill direction is limited to the horizontal pair and falls
                                    // back to LeftToRight when the current value is not one of
                                    // them.
                                    refEditor.UpdateAllowedValues(new List<Enum> { IFWScrollDirection.LeftToRight, IFWScrollDirection.RightToLeft });

                                    if (FillDirectionProperty != null)
                                    {
                                        bool bChangeValue = true;
                                        if (FillDirectionProperty.CurrentValue is IFWScrollDirection)
                                        {
                                            if ((IFWScrollDirection)FillDirectionProperty.CurrentValue == IFWScrollDirection.LeftToRight || (IFWScrollDirection)FillDirectionProperty.CurrentValue == IFWScrollDirection.RightToLeft)
                                            {
                                                bChangeValue = false;
                                            }
                                        }

                                        if (bChangeValue)
                                        {
                                            FillDirectionProperty.SetValue(new DesignExplicityValueVM(IFWScrollDirection.LeftToRight));
                                        }
                                    }  
                                }
                            }
                            else
                            {
                                // Mirror of the vertical case: a bound Rows value is made
                                // explicit, then Columns takes the Rows count, so 3 rows become 3
                                // columns.
                                if (RowsProperty != null && ColumnsProperty != null)
                                {
                                    if (bHasOrientationChanged)
                                    {
                                        if (RowsProperty.Value is DesignCompositeBindingValueVM)
                                        {
                                            RowsProperty.SetValue(new DesignExplicityValueVM(RowsProperty.CurrentValue));
                                        }
                                        ColumnsProperty.SetValue(new DesignExplicityValueVM(RowsProperty.CurrentValue));
                                    }
                                }

                                // Any non-vertical orientation shows Columns and hides Rows.
                                refRowsEditor.IsVisible = false;
                                refColumnsEditor.IsVisible = true;
                                
                                if (refScrollDirectionEditor != null)
                                {
                                    EnumPropertyEditor refEditor = refScrollDirectionEditor.Editor as EnumPropertyEditor;

                                    // Scrolling is limited to LeftToRight and RightToLeft, and
                                    // LeftToRight is the reset value for anything else.
                                    refEditor.UpdateAllowedValues(new List<Enum> { IFWScrollDirection.LeftToRight, IFWScrollDirection.RightToLeft });

                                    if (ScrollDirectionProperty != null)
                                    {
                                        bool bChangeValue = true;
                                        if (ScrollDirectionProperty.CurrentValue is IFWScrollDirection)
                                        {
                                            if ((IFWScrollDirection)ScrollDirectionProperty.CurrentValue == IFWScrollDirection.LeftToRight || (IFWScrollDirection)ScrollDirectionProperty.CurrentValue == IFWScrollDirection.RightToLeft)
                                            {
                                                bChangeValue = false;
                                            }
                                        }

                                        if (bChangeValue)
                                        {
                                            ScrollDirectionProperty.SetValue(new DesignExplicityValueVM(IFWScrollDirection.LeftToRight));
                                        }                 
                                    }
                                }

                                if (refFillDirectionEditor != null)
                                {
                                    EnumPropertyEditor refEditor = refFillDirectionEditor.Editor as EnumPropertyEditor;

                                    // Fill is limited to the vertical pair here and resets to
                                    // BottomToTop when the current value is not one of them.
                                    refEditor.UpdateAllowedValues(new List<Enum> { IFWScrollDirection.BottomToTop, IFWScrollDirection.TopToBottom });

                                    if (FillDirectionProperty != null)
                                    {
                                        bool bChangeValue = true;
                                        if (FillDirectionProperty.CurrentValue is IFWScrollDirection)
                                        {
                                            if ((IFWScrollDirection)FillDirectionProperty.CurrentValue == IFWScrollDirection.BottomToTop || (IFWScrollDirection)FillDirectionProperty.CurrentValue == IFWScrollDirection.TopToBottom)
                                            {
                                                bChangeValue = false;
                                            }
                                        }

                                        if (bChangeValue)
                                        {
                                            FillDirectionProperty.SetValue(new DesignExplicityValueVM(IFWScrollDirection.BottomToTop));
                                        }  
                                    }
                                }
                            }
                        }
                    }

                    // Stops only the recording this call started, leaving an outer caller's
                    // recording open.
                    if (bRecorder)
                    {
                        UndoHelper.TryStopActionRecording(services);
                    }
                }
            }
        }
        #endregion
    }
}
