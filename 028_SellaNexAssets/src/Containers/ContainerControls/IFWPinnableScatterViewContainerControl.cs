/*
 * Adds a pin toggle to a scatter view container: pinning turns off manipulation, closes the
 * annotation menu and sets the content relation to the pinned position. Clicking PART_PinButton
 * writes IsPinned on the view model, and the view model's IsPinnedChanged event carries the change
 * back into the control. The button is hidden while maximized, and both a Maximized initial view
 * state and opening the annotation menu unpin the container. Each display-button style update
 * (radius, flat look, colors, shadow) also copies the view model's value onto the pin button when
 * it implements the Strato control interfaces.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Containers.Containers;
using SellaNex.Assets.ViewControls;
using SellaNex.MVVM.ViewModel;
using SellaNex.Styles.Strato.Interfaces;

namespace SellaNex.Assets.Containers.ContainerControls
{
	/// <summary>
	/// If the template has no ToggleButton named PART_PinButton, the field stays null and every use
	/// of it is skipped.
	/// </summary>
	[IFWViewControlDefinition(InterfaceType = typeof(IFWPinnableScatterViewContainerVM))]
	[TemplatePart(Name = "PART_PinButton", Type = typeof (ToggleButton))]
	public class IFWPinnableScatterViewContainerControl : IFWSimpleScatterViewContainerControl
	{
		/// <summary>
		/// Set by GetTemplateParts and reset to null by ClearTemplateParts.
		/// </summary>
		protected ToggleButton m_refPARTPinButton = null;

		#region Constructor
		static IFWPinnableScatterViewContainerControl()
		{
			Type refDomainType = typeof (IFWPinnableScatterViewContainerControl);
			// Makes WPF use the default style keyed by this type.
			DefaultStyleKeyProperty.OverrideMetadata(refDomainType, new FrameworkPropertyMetadata(refDomainType));
		}

		public IFWPinnableScatterViewContainerControl()
		{
			// The container starts out movable; OnContainerIsPinnedChanged turns this off while
			// pinned.
			IsManipulationEnabled = true;
		}
		#endregion


		#region Event Handlers
		/// <summary>
		/// Runs on every IsPinned change raised by the view model, whatever set it: the pin button,
		/// the initial view state or the annotation menu.
		/// </summary>
		private void OnContainerIsPinnedChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
		{
			base.SetIsPinned(args.NewValue);

			// Both the WPF manipulation flag and the control's own manipulable state are set to
			// the inverse of the pin, so a pinned container cannot be dragged.
			IsManipulationEnabled = !args.NewValue;
			SetIsManipulable(!args.NewValue);
			UpdateControlButtonStatus();
			UpdateContainerContentRelation();

			// Pinning closes the annotation menu, and opening the menu unpins, so the menu and the
			// pin are not left on together.
			if (args.NewValue)
			{
				AnnotationMenuOpened = false;
			}
		}
		#endregion

		protected void OnPinButtonClicked(object sender, RoutedEventArgs e)
		{
			if (ContainerInterface != null && ContainerInterface is IFWPinnableScatterViewContainerVM)
			{
				IFWPinnableScatterViewContainerVM refToggleState = ContainerInterface as IFWPinnableScatterViewContainerVM;

				// A three-state toggle can report null; that click is ignored. Otherwise only the
				// view model is written, and the visual changes follow from
				// OnContainerIsPinnedChanged.
				if (m_refPARTPinButton.IsChecked != null)
				{
					refToggleState.IsPinned = m_refPARTPinButton.IsChecked.Value;
				}
			}
		}

		protected override void UnbindFromTemplateParts()
		{
			base.UnbindFromTemplateParts();
			if (m_refPARTPinButton != null)
			{
				m_refPARTPinButton.Click -= OnPinButtonClicked;
			}
		}
		protected override void BindToTemplateParts()
		{
			base.BindToTemplateParts();
			if (m_refPARTPinButton != null)
			{
				m_refPARTPinButton.Click += OnPinButtonClicked;
			}
		}
		protected override void GetTemplateParts()
		{
			base.GetTemplateParts();
			// The as cast yields null when the part is missing or is not a ToggleButton.
			m_refPARTPinButton = GetTemplateChild("PART_PinButton") as ToggleButton;
		}
		protected override void ClearTemplateParts()
		{
			base.ClearTemplateParts();
			m_refPARTPinButton = null;
		}

		protected override void OnContainerInterfaceChanged(IFWContainerVM oldContainerInterface, IFWContainerVM newContainerInterface)
		{
			base.OnContainerInterfaceChanged(oldContainerInterface, newContainerInterface);
			// Subscription moves from the old view model to the new one, so only the current
			// model's pin changes reach the control.
			if (oldContainerInterface != null && oldContainerInterface is IFWPinnableScatterViewContainerVM)
			{
				IFWPinnableScatterViewContainerVM refToggleContainerVM = oldContainerInterface as IFWPinnableScatterViewContainerVM;
				refToggleContainerVM.IsPinnedChanged -= OnContainerIsPinnedChanged;
			}
			if (newContainerInterface != null && newContainerInterface is IFWPinnableScatterViewContainerVM)
			{
				IFWPinnableScatterViewContainerVM refToggleContainerVM = newContainerInterface as IFWPinnableScatterViewContainerVM;
				refToggleContainerVM.IsPinnedChanged += OnContainerIsPinnedChanged;
			}
		}
		protected override void UpdateControlButtonStatus()
		{
			// For a view model that is not pinnable, neither the base update nor the pin button
			// update runs.
			if (ContainerInterface != null && ContainerInterface is IFWPinnableScatterViewContainerVM)
			{
				var refToggleState = ContainerInterface as IFWPinnableScatterViewContainerVM;
				
				base.UpdateControlButtonStatus();
                
				if (m_refPARTPinButton != null)
				{
					if (IsMaximized)
					{
						// Hidden keeps the button's layout space while maximized; its checked
						// state is refreshed only when it becomes visible again.
						m_refPARTPinButton.Visibility = Visibility.Hidden;
					}
					else
					{
						m_refPARTPinButton.Visibility = Visibility.Visible;
						m_refPARTPinButton.IsChecked = refToggleState.IsPinned;
					}
				}
			}
		}
		protected override void UpdateContainerContentRelation()
		{
			if (ContainerInterface != null && ContainerInterface is IFWPinnableScatterViewContainerVM)
			{
				var refToggleContainerVM = ContainerInterface as IFWPinnableScatterViewContainerVM;
				// Example: pinned and not maximized gives Normal_Pinned_Position and skips the
				// base; pinned but maximized falls through to the base rule.
				if (refToggleContainerVM.IsPinned && !IsMaximized)
				{
					refToggleContainerVM.ContainerContentRelation = ContainerContentRelations.Normal_Pinned_Position;
					return;
				}

				base.UpdateContainerContentRelation();
			}
		}

		protected override void OnContainerInterfaceInitialViewStateChanged(object sender, IFWPropertyChangedEventArgs<SellaNex.Assets.Containers.ScatterViewInitialViewStates> args)
		{
			base.OnContainerInterfaceInitialViewStateChanged(sender, args);
			if (ContainerInterface != null && ContainerInterface is IFWPinnableScatterViewContainerVM)
			{
				var refToggleContainerVM = ContainerInterface as IFWPinnableScatterViewContainerVM;
				// A container whose initial state is Maximized is forced unpinned, which matches
				// the button being hidden when maximized.
				if (refToggleContainerVM.InitialViewState == SellaNex.Assets.Containers.ScatterViewInitialViewStates.Maximized)
				{
					refToggleContainerVM.IsPinned = false;
				}
			}
		}

		protected override void HandleAnnotationMenuOpenedChanged(bool refOldValue, bool refNewValue)
		{
			base.HandleAnnotationMenuOpenedChanged(refOldValue, refNewValue);
			if (ContainerInterface != null && ContainerInterface is IFWPinnableScatterViewContainerVM)
			{
				IFWPinnableScatterViewContainerVM refToggleContainerVM = ContainerInterface as IFWPinnableScatterViewContainerVM;
				// Only opening the menu unpins; closing it leaves the pin as it is.
				if (AnnotationMenuOpened)
				{
					refToggleContainerVM.IsPinned = false;
				}
			}
		}

		protected override void UpdateDisplayButtonsRadius()
		{
			base.UpdateDisplayButtonsRadius();

			if (ContainerInterface != null && ContainerInterface is IFWAbstractManipulableScatterViewContainerVM)
			{
				var refContainerVM = ContainerInterface as IFWAbstractManipulableScatterViewContainerVM;

				// The radius is applied only if the button implements IIFWStratoControl; otherwise
				// the button keeps its template look.
				if (m_refPARTPinButton != null &&
					 m_refPARTPinButton is IIFWStratoControl)
				{
					(m_refPARTPinButton as IIFWStratoControl).CornerRadius =
						refContainerVM.DisplayButtonsRadius;
				}
			}
		}
		protected override void UpdateDisplayButtonsFlat()
		{
			base.UpdateDisplayButtonsFlat();

			if (ContainerInterface != null && ContainerInterface is IFWAbstractManipulableScatterViewContainerVM)
			{
				var refContainerVM = ContainerInterface as IFWAbstractManipulableScatterViewContainerVM;

				// Example: DisplayButtonsFlat true sets both volume layers to hidden, and false
				// shows both.
				if (m_refPARTPinButton != null &&
					 m_refPARTPinButton is IIFWStratoControl)
				{
					(m_refPARTPinButton as IIFWStratoControl).IsVolume1Visible = !refContainerVM.DisplayButtonsFlat;
					(m_refPARTPinButton as IIFWStratoControl).IsVolume2Visible = !refContainerVM.DisplayButtonsFlat;
				}
			}
		}
		protected override void UpdateDisplayButtonsOutlineColor()
		{
			base.UpdateDisplayButtonsOutlineColor();

			if (ContainerInterface != null && ContainerInterface is IFWAbstractManipulableScatterViewContainerVM)
			{
				var refContainerVM = ContainerInterface as IFWAbstractManipulableScatterViewContainerVM;
				SellaNex.Common.IFWColor refNewColor = refContainerVM.DisplayButtonsOutlineColor;
				// The framework color is converted channel by channel into a WPF Color; a null
				// color leaves the button unchanged.
				if (m_refPARTPinButton != null &&
					 m_refPARTPinButton is IIFWStratoControl &&
					 refNewColor != null)
				{
					(m_refPARTPinButton as IIFWStratoControl).BorderColor =
						System.Windows.Media.Color.FromArgb(refNewColor.A,
						 refNewColor.R,
						 refNewColor.G,
						 refNewColor.B);
				}
			}
		}
		protected override void UpdateDisplayButtonsPressedColor()
		{
			base.UpdateDisplayButtonsPressedColor();

			if (ContainerInterface != null && ContainerInterface is IFWAbstractManipulableScatterViewContainerVM)
			{
				var refContainerVM = ContainerInterface as IFWAbstractManipulableScatterViewContainerVM;
				SellaNex.Common.IFWColor refNewColor = refContainerVM.DisplayButtonsPressedColor;
				if (m_refPARTPinButton != null &&
					 m_refPARTPinButton is IIFWStratoControl &&
					 refNewColor != null)
				{
					(m_refPARTPinButton as IIFWStratoControl).PressedVeilColor =
						System.Windows.Media.Color.FromArgb(refNewColor.A,
						 refNewColor.R,
						 refNewColor.G,
						 refNewColor.B);
				}
			}
		}
		protected override void UpdateDisplayButtonsCheckedColor()
		{
			base.UpdateDisplayButtonsCheckedColor();

			if (ContainerInterface != null && ContainerInterface is IFWAbstractManipulableScatterViewContainerVM)
			{
				var refContainerVM = ContainerInterface as IFWAbstractManipulableScatterViewContainerVM;
				SellaNex.Common.IFWColor refNewColor = refContainerVM.DisplayButtonsCheckedColor;
				// The checked veil needs the narrower IIFWStratoToggleControl interface rather
				// than IIFWStratoControl.
				if (m_refPARTPinButton != null &&
					 m_refPARTPinButton is IIFWStratoToggleControl &&
					 refNewColor != null)
				{
					(m_refPARTPinButton as IIFWStratoToggleControl).CheckedVeilColor =
						System.Windows.Media.Color.FromArgb(refNewColor.A,
						 refNewColor.R,
						 refNewColor.G,
						 refNewColor.B);
				}
			}
		}
		protected override void UpdateDisplayButtonsFillColor()
		{
			base.UpdateDisplayButtonsFillColor();

			if (ContainerInterface != null && ContainerInterface is IFWAbstractManipulableScatterViewContainerVM)
			{
				var refContainerVM = ContainerInterface as IFWAbstractManipulableScatterViewContainerVM;
				SellaNex.Common.IFWColor refNewColor = refContainerVM.DisplayButtonsFillColor;
				if (m_refPARTPinButton != null &&
					 m_refPARTPinButton is IIFWStratoControl &&
					 refNewColor != null)
				{
					(m_refPARTPinButton as IIFWStratoControl).WidgetColor =
						System.Windows.Media.Color.FromArgb(refNewColor.A,
						 refNewColor.R,
						 refNewColor.G,
						 refNewColor.B);
				}
			}
		}
		protected override void UpdateDisplayButtonsShadow()
		{
			base.UpdateDisplayButtonsShadow();

			if (ContainerInterface != null && ContainerInterface is IFWAbstractManipulableScatterViewContainerVM)
			{
				var refContainerVM = ContainerInterface as IFWAbstractManipulableScatterViewContainerVM;

				// The shadow flag is copied as is, with no inversion, unlike the flat setting.
				if (m_refPARTPinButton != null &&
					 m_refPARTPinButton is IIFWStratoControl)
				{
					(m_refPARTPinButton as IIFWStratoControl).IsShadowVisible =
						refContainerVM.DisplayButtonsShadow;
				}
			}
		}
	}
}
