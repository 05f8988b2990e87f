using System;
using System.Windows;
using System.Windows.Controls;
using SellaNex.Composer.Common.Workspace.Toolbar;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Composer.View.Controls
{
	/// <summary>
	/// Default toolbar control item.
	/// </summary>
	/// <remarks>
	/// This control is used to handle the column its corresponding cell is attached to. This column mechanism is required in order that
	/// item toolbar item content does not influence each other and remains within the bounds of the corresponding cell.
	/// </remarks>
	public class ToolbarItemControl : ContentControl
	{

		#region Properties
		/// <summary>
		/// Identifies the <see cref="ViewModel"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty ViewModelProperty =
			DependencyProperty.Register("ViewModel", typeof(ToolbarItemVM), typeof(ToolbarItemControl),
				new FrameworkPropertyMetadata(null,
					new PropertyChangedCallback(OnViewModelChanged)));

		/// <summary>
		/// Gets / sets the ViewModel.
		/// </summary>
		public ToolbarItemVM ViewModel
		{
			get { return (ToolbarItemVM)GetValue(ViewModelProperty); }
			set { SetValue(ViewModelProperty, value); }
		}

		/// <summary>
		/// <see cref="ViewModel"/> changed callback handler.
		/// </summary>
		private static void OnViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			ToolbarItemControl c = (ToolbarItemControl)d;
			ToolbarItemVM oldViewModel = (ToolbarItemVM)e.OldValue;
			ToolbarItemVM newViewModel = c.ViewModel;
			c.OnViewModelChanged(oldViewModel, newViewModel);
		}
		/// <summary>
		/// <see cref="ViewModel"/> changed method handler.
		/// </summary>
		/// <param name="oldViewModel">Old <see cref="ViewModel"/> value.</param>
		/// <param name="newViewModel">New <see cref="ViewModel"/> value.</param>
		protected virtual void OnViewModelChanged(ToolbarItemVM oldViewModel, ToolbarItemVM newViewModel)
		{
			// Moves the IndexChanged subscription to the new view model so the old one no longer
			// updates this control.
			if (oldViewModel != null)
			{
				oldViewModel.IndexChanged -= OnViewModelIndexChanged;
			}
			if (newViewModel != null)
			{
				newViewModel.IndexChanged += OnViewModelIndexChanged;
			}

			// Sizes the column before the content changes; when not yet in a grid this does
			// nothing and OnLoaded sizes it later.
			UpdateAssociatedColumn();
			Content = newViewModel;
		}

		/// <summary>
		/// Gets / sets the mechanism available to handle the column related to the toolbar item.
		/// </summary>
		public ColumnDefinition AssociatedColumnDefinition
		{
			get { return m_refAssociatedColumnDefinition; }
			set 
			{
				ColumnDefinition refOldValue = m_refAssociatedColumnDefinition;
				if (ValidateAssociatedColumnDefinitionChange(refOldValue, value))
				{
					m_refAssociatedColumnDefinition = value;
					HandleAssociatedColumnDefinitionChanged(refOldValue, m_refAssociatedColumnDefinition);
				}
			}			
		}

		/// <summary>
		/// Validates the <see cref="AssociatedColumnDefinition"/> property change.
		/// </summary>
		/// <remarks>
		/// The default value refuses the modification if the same value is provided.
		/// </remarks>
		/// <param name="refOldValue">The old <see cref="AssociatedColumnDefinition"/> value.</param>
		/// <param name="refRequestedValue">The new requested <see cref="AssociatedColumnDefinition"/> value.</param>
		/// <returns>The validation result.</returns>
		protected virtual Boolean ValidateAssociatedColumnDefinitionChange(ColumnDefinition refOldValue,
			ColumnDefinition refRequestedValue)
		{
			// Reference comparison, so reassigning the same column does not call the change
			// handler.
			return (refOldValue != refRequestedValue);
		}

		/// <summary>
		/// Method invoked after the <see cref="AssociatedColumnDefinition"/> property value
		/// has be modified.
		/// </summary>
		/// <remarks>
		/// The default configuration is void.
		/// </remarks>
		/// <param name="refOldValue">The old <see cref="AssociatedColumnDefinition"/> value.</param>
		/// <param name="refNewValue">The new <see cref="AssociatedColumnDefinition"/> value.</param>
		protected virtual void HandleAssociatedColumnDefinitionChanged(ColumnDefinition refOldValue,
			ColumnDefinition refNewValue)
		{			
		}

		/// <summary>
		/// Backing field for <see cref="AssociatedColumnDefinition"/>.
		/// </summary>
		protected ColumnDefinition m_refAssociatedColumnDefinition = null;
		#endregion
		
		#region Methods

		/// <summary>
		/// Default constructor for ToolbarItemControl class.
		/// </summary>
		public ToolbarItemControl()
		{
			Loaded += new RoutedEventHandler(OnLoaded);
			Unloaded += new RoutedEventHandler(OnUnloaded);
		}

		/// <summary>
		/// Update the column associated with the control according to the
		/// container and the column ToolboxItemVM index.
		/// </summary>
		private void UpdateAssociatedColumn()
		{
			// Only a Grid parent has columns to size; in any other container this does nothing.
			Grid grid = VisualParent as Grid;
			if (grid != null)
			{
				// The column comes from the Grid.Column attached value, not the view model Index;
				// the index change only triggers a refresh.
				int iColIndex = Grid.GetColumn(this);
				// Columns that do not exist yet are skipped rather than created here.
				if (iColIndex < grid.ColumnDefinitions.Count)
				{
					AssociatedColumnDefinition = grid.ColumnDefinitions[iColIndex];
					if (ViewModel != null)
					{
						// Writes the view model sizes into the shared column, so the last item
						// sized wins if two share a column.
						AssociatedColumnDefinition.MinWidth = ViewModel.MinWidth;
						AssociatedColumnDefinition.MaxWidth = ViewModel.MaxWidth;
						AssociatedColumnDefinition.Width = ViewModel.Width;
					}
				}
			}
		}
		/// <summary>
		/// OnLoaded event handler.
		/// </summary>
		private void OnLoaded(object sender, RoutedEventArgs args)
		{
			UpdateAssociatedColumn();
		}

		/// <summary>
		/// OnUnloaded event handler.
		/// </summary>
		private void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
		{
			// Releases the column when leaving the tree; OnLoaded assigns it again.
			AssociatedColumnDefinition = null;
		}
		/// <summary>
		/// OnViewModelIndexChanged event handler.
		/// </summary>
		private void OnViewModelIndexChanged(object sender, IFWPropertyChangedEventArgs<int> args)
		{			
			UpdateAssociatedColumn();
		}

		#endregion			
	}
}
