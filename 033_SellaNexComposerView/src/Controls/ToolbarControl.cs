using SellaNex.Composer.Common.Workspace.Toolbar;
using SellaNex.Events;
using SellaNex.SystemCore;
using SellaNex.MVVM.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;

namespace SellaNex.Composer.View.Controls
{
	/// <summary>
	/// Default toolbar control.
	/// </summary>
	[TemplatePart(Name = "PART_MainGrid", Type = typeof(Grid))]
	[TemplateVisualState(Name = "Visible", GroupName = "TooltipStates")]
	[TemplateVisualState(Name = "Hidden", GroupName = "TooltipStates")]
	public class ToolbarControl : Control
	{

		#region Properties
		/// <summary>
		/// Identifies the <see cref="TooltipOpacity"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty TooltipOpacityProperty =
			DependencyProperty.RegisterAttached("TooltipOpacity",
				typeof(Double), typeof(ToolbarControl),
				new FrameworkPropertyMetadata(0.0,
					FrameworkPropertyMetadataOptions.Inherits,
					new PropertyChangedCallback(OnTooltipOpacityChanged),
					new CoerceValueCallback(CoerceTooltipOpacity)));

		/// <summary>
		/// Gets the tooltip opacity value.
		/// </summary>
		/// <returns>
		/// The tooltip opacity value.
		/// </returns>
		public static Double GetTooltipOpacity(DependencyObject d)
		{
			// Inherited attached property: setting it on the toolbar reaches all descendants
			// unless they override it.
			return (Double)d.GetValue(TooltipOpacityProperty);
		}
		/// <summary>
		/// Sets the value of the tooltip opacity.
		/// </summary>
		public static void SetTooltipOpacity(DependencyObject d, Double value)
		{
			d.SetValue(TooltipOpacityProperty, value);
		}
		/// <summary>
		/// Handles changes to the tooltip opacity ("TooltipOpacity") property.
		/// </summary>
		private static void OnTooltipOpacityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			Double oldValue = (Double)e.OldValue;
			Double newValue = (Double)d.GetValue(TooltipOpacityProperty);
		}
		/// <summary>
		/// Ensures that the TooltipOpacity property is between 0.0 and 1.0.
		/// </summary>
		private static Object CoerceTooltipOpacity(DependencyObject d, Object value)
		{
			// Clamps to the range 0.0 to 1.0, for example 1.4 becomes 1.0 and -0.2 becomes 0.0.
			Double newValue = (Double)value;
			newValue = Math.Max(newValue, 0.0);
			newValue = Math.Min(newValue, 1.0);
			return newValue;
		}

		/// <summary>
		/// Identifies the <see cref="Toolbar"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty ToolbarProperty =
			DependencyProperty.Register("Toolbar", typeof(ToolbarVM), typeof(ToolbarControl),
				new FrameworkPropertyMetadata(null,
					new PropertyChangedCallback(OnToolbarChanged)));

		/// <summary>
		/// Gets / sets the toolbar.
		/// </summary>
		public ToolbarVM Toolbar
		{
			get { return (ToolbarVM)GetValue(ToolbarProperty); }
			set { SetValue(ToolbarProperty, value); }
		}

		/// <summary>
		/// <see cref="Toolbar"/> changed callback handler.
		/// </summary>
		private static void OnToolbarChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			ToolbarControl c = (ToolbarControl)d;
			ToolbarVM oldToolbar = (ToolbarVM)e.OldValue;
			ToolbarVM newToolbar = c.Toolbar;
			c.OnToolbarChanged(oldToolbar, newToolbar);
		}
		/// <summary>
		/// <see cref="Toolbar"/> changed method handler.
		/// </summary>
		/// <param name="oldToolbar">Old <see cref="Toolbar"/> value.</param>
		/// <param name="newToolbar">New <see cref="Toolbar"/> value.</param>
		protected virtual void OnToolbarChanged(ToolbarVM oldToolbar, ToolbarVM newToolbar)
		{
			// The old collection is disposed and unhooked before the new one is built so removed
			// toolbars stop driving this control.
			if (oldToolbar != null && m_refToolbarItemControls != null)
			{
				m_refToolbarItemControls.Dispose();
				m_refToolbarItemControls.ItemAdded -= OnToolbarItemControlAdded;
				m_refToolbarItemControls.ItemRemoved -= OnToolbarItemControlRemoved;
				m_refToolbarItemControls = null;
			}

			if (newToolbar != null)
			{				
				m_refToolbarItemControls =
					new IFWSynchronizedCollection<ToolbarItemVM, ToolbarItemControl>(newToolbar, "Items",
						new ItemCreatorDelegate<ToolbarItemVM, ToolbarItemControl>(CreatePanelControl),
						new FinalizeRemoveItemDelegate<ToolbarItemControl>(FinalizeRemovePanelControl));

				// Adds the controls already in the new collection; later additions arrive through
				// ItemAdded, subscribed only afterwards so nothing is added twice.
				InitializeMainGrid();

				m_refToolbarItemControls.ItemAdded += OnToolbarItemControlAdded;
				m_refToolbarItemControls.ItemRemoved += OnToolbarItemControlRemoved;				
			}
		}

		/// <summary>
		/// Toolbar main grid.
		/// </summary>
		protected Grid m_partMainGrid = null;

		/// <summary>
		/// The synchronized collection handling the lifetime management of toolbar item controls.
		/// </summary>
		protected IFWSynchronizedCollection<ToolbarItemVM, ToolbarItemControl> m_refToolbarItemControls = null;

		/// <summary>
		/// Indentifies the <see cref="ShowTooltipCommand"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty ShowTooltipCommandProperty =
			DependencyProperty.Register("ShowTooltipCommand",
				typeof(IFWDelegateCommand),	typeof(ToolbarControl),
				new FrameworkPropertyMetadata(null));

		/// <summary>
		/// Gets / sets the toolbar show tooltip command.
		/// </summary>
		public IFWDelegateCommand ShowTooltipCommand
		{
			get { return (IFWDelegateCommand)GetValue(ShowTooltipCommandProperty); }
			set { SetValue(ShowTooltipCommandProperty, value); }
		}

		/// <summary>
		/// Indentifies the <see cref="HideTooltipCommand"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty HideTooltipCommandProperty =
			DependencyProperty.Register("HideTooltipCommand",
				typeof(IFWDelegateCommand), typeof(ToolbarControl),
				new FrameworkPropertyMetadata(null));

		/// <summary>
		/// Gets / sets the toolbar hide tooltip command.
		/// </summary>
		public IFWDelegateCommand HideTooltipCommand
		{
			get { return (IFWDelegateCommand)GetValue(HideTooltipCommandProperty); }
			set { SetValue(HideTooltipCommandProperty, value); }
		}
		#endregion
		
		#region Methods

		public ToolbarControl()
		{		
			// Created once per control and handed to every item view model in CreatePanelControl,
			// so all items toggle the same tooltip visual state.
			ShowTooltipCommand = new IFWDelegateCommand(ExecuteShowTooltipCommand, CanExecuteShowTooltipCommand);
			HideTooltipCommand = new IFWDelegateCommand(ExecuteHideTooltipCommand, CanExecuteHideTooltipCommand);
		}

		/// <summary>
		/// OnApplyTemplate Override
		/// </summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			// The template may lack the grid; every grid use below checks for null.
			m_partMainGrid = GetTemplateChild("PART_MainGrid") as Grid;

			// Covers a toolbar set before the template was applied, when the grid did not yet
			// exist.
			InitializeMainGrid();
		}

		/// <summary>
		/// Method invoked by the IFWSynchronizedCollection when a new item may need to be created.
		/// </summary>
		private ToolbarItemControl CreatePanelControl(ToolbarItemVM item)
		{
			ToolbarItemControl control = new ToolbarItemControl()
			{
				ViewModel = item
			};
			item.ShowTooltipCommand = ShowTooltipCommand;
			item.HideTooltipCommand = HideTooltipCommand;
			return control;
		}

		/// <summary>
		/// Method invoked by the IFWSynchronizedCollection when an old item may need to be removed.
		/// </summary>
		private void FinalizeRemovePanelControl(ToolbarItemControl item)
		{
			// Clearing the view model unhooks the control's IndexChanged subscription.
			item.ViewModel = null;
		}

		/// <summary>
		/// Method invoked when a created toolbar item control is removed.
		/// </summary>
		private void OnToolbarItemControlRemoved(object sender, IFWGenericEventArgs<Object> args)
		{
			ToolbarItemControl control = args.Param as ToolbarItemControl;
			if (control != null && m_partMainGrid != null)
			{
				m_partMainGrid.Children.Remove(control);				
			}
		}

		/// <summary>
		/// Method invoked when a created toolbar item control is added.
		/// </summary>
		private void OnToolbarItemControlAdded(object sender, IFWGenericEventArgs<Object> args)
		{
			ToolbarItemControl control = args.Param as ToolbarItemControl;
			if (control != null && m_partMainGrid != null)
			{
				// The column must exist before the control joins the grid, or the item's column
				// sizing is skipped.
				CheckColumn(control.ViewModel.Index);	
				m_partMainGrid.Children.Add(control);
			}
		}

		/// <summary>
		/// Execute Can method
		/// </summary
		private Boolean CanExecuteShowTooltipCommand(object o)
		{
			return true;
		}

		/// <summary>
		/// Execute method
		/// </summary
		private void ExecuteShowTooltipCommand(object o)
		{
			VisualStateManager.GoToState(this, "Visible", true);
		}

		/// <summary>
		/// Execute Can method
		/// </summary
		private Boolean CanExecuteHideTooltipCommand(object o)
		{
			return true;
		}

		/// <summary>
		/// Execute method
		/// </summary
		private void ExecuteHideTooltipCommand(object o)
		{
			VisualStateManager.GoToState(this, "Hidden", true);
		}

		/// <summary>
		/// Method invoked to manage part of the visual tree
		/// related to the toolbar items.
		/// </summary>
		private void InitializeMainGrid()
		{	
			// Runs from both the toolbar change and template application; controls still held
			// by an earlier grid are detached from it before being added.
			if (m_partMainGrid != null && m_refToolbarItemControls != null)
			{
				foreach (ToolbarItemControl item in m_refToolbarItemControls)
				{
					Panel parent = item.Parent as Panel;
					if (parent != null)
					{
						parent.Children.Remove(item);
					}
					CheckColumn(item.ViewModel.Index);
					m_partMainGrid.Children.Add(item);
				}
			}
		}

		/// <summary>
		/// Checks that column at the specified index exists within 
		/// the main grid. If not, required amount of column definitions
		/// is added.
		/// </summary>
		private void CheckColumn(int requiredIndex)
		{
			if (Toolbar == null)
			{
				return;
			}			
			if (m_partMainGrid == null)
			{
				return;
			}
			
			// Grows the grid to cover the index, for example index 3 with one column adds three
			// Auto columns; columns are never removed.
			while (requiredIndex >= m_partMainGrid.ColumnDefinitions.Count)
			{
				m_partMainGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
			}
		}
		#endregion		
	}
}
