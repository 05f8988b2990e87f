using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Shapes;
using System.ComponentModel;

using SellaNex.Assets.Visuals;
using SellaNex.Assets.Common;
using SellaNex.Assets.Infos;
using SellaNex.Assets.Services;

using SellaNex.MVVM.ViewModel;

using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;

using System.Windows.Threading;
using SellaNex.Base.Deferring;

using SellaNex.Helpers;
using SellaNex.Effects;
using System.Windows.Media;
using System.Windows.Media.Effects;
using SellaNex.Assets.Factory;
using SellaNex.Assets.Effects;

namespace SellaNex.Assets.Controls
{
	/// <summary>
	/// This <see cref="Grid"/> is the visual host for all the assets (<see cref="IFWVisualControl"/>) treated by TelveFen. 
	/// <para />So, everytime an asset must be shown, we insert an instance of this <see cref="Grid"/> into the visual tree.
	/// </summary>
	public class IFWVisualHostControl : Grid, IIFWServicesClient, IDisposable
	{
		#region Private members

		/// <summary>
		/// Keeps a reference on the services <see cref="IFWVisualHostControl"/> must used to display <see cref="Visual"/>, 
		/// in the case a specific services locator isn't assigned.
		/// </summary>
		private IIFWServicesLocator m_refTemporaryServicesLocator;

		/// <summary>
		/// Keeps a reference on the created visual control.
		/// </summary>
		private IIFWVisualControl m_refVisualControl;

		/// <summary>
		/// Root visual effect control that will be used to add a new cache for the visual.
		/// </summary>
		protected IFWEffectControl m_refTopEffectControl;

		/// <summary>
		/// Rectangle that will be used to render visuals with effects.
		/// </summary>
		protected Rectangle m_refEffectRectangle;

		#endregion

		#region Public members

		#region Visual property

		/// <summary>
		/// Identifies the <see cref="Visual"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty VisualProperty =
			DependencyProperty.Register(
				"Visual",
				typeof(IFWVisualVM),
				typeof(IFWVisualHostControl),
				new FrameworkPropertyMetadata(
					default(IFWVisualVM),
					new PropertyChangedCallback(OnVisualChanged)));

		/// <summary>
		/// Gets or sets the <see cref="Visual"/> property. 
		/// This dependency property indicates the viewmodel of the visual to be displayed.
		/// </summary>
		[Description("Gets or sets the Visual property. This dependency property " + 
			"indicates the viewmodel of the visual to be displayed.")]
		[Category("IFWVisualHostControl Properties")]
		public IFWVisualVM Visual
		{
			get { return (IFWVisualVM)GetValue(VisualProperty); }
			set { SetValue(VisualProperty, value); }
		}

		/// <summary>
		/// <see cref="VisualProperty"/> property changed handler. 
		/// </summary>
		/// <param name="d">VisualControl that changed its Visual.</param>
		/// <param name="e">DependencyPropertyChangedEventArgs.</param>
		private static void OnVisualChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// The cast assumes the callback is only registered on this type, which the
			// registration above guarantees.
			IFWVisualHostControl source = (IFWVisualHostControl)d;
			IFWVisualVM oldValue = (IFWVisualVM)e.OldValue;
			// The new value is read back from the property rather than from e.NewValue, so it
			// reflects the effective value after coercion.
			IFWVisualVM newValue = source.Visual;
			source.OnVisualChanged(oldValue, newValue);
		}

		#endregion

		#region AwaitedVisibility property
		
		/// <summary>
		/// Identifies the <see cref="AwaitedVisibility"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty AwaitedVisibilityProperty =
			DependencyProperty.Register(
				"AwaitedVisibility",
				typeof(Visibility),
				typeof(IFWVisualHostControl),
				new FrameworkPropertyMetadata(
					Visibility.Collapsed,
					new PropertyChangedCallback(OnAwaitedVisibilityChanged)));

		/// <summary>
		/// Gets or sets the <see cref="AwaitedVisibility"/> property. 
		/// This dependency property indicates the awaited visibility of the visual host control.
		/// </summary>
		[Category("IFWVisualHostControl Properties")]
		[Description("Gets or sets the AwaitedVisibility property. " +
			"This dependency property indicates the awaited visibility of the visual host control.")]
		public Visibility AwaitedVisibility
		{
			get { return (Visibility)GetValue(AwaitedVisibilityProperty); }
			set { SetValue(AwaitedVisibilityProperty, value); }
		}

		/// <summary>
		/// <see cref="AwaitedVisibilityProperty"/> property changed handler.
		/// </summary>
		/// <param name="d">VisualControl that changed its Visual.</param>
		/// <param name="e">DependencyPropertyChangedEventArgs.</param>
		private static void OnAwaitedVisibilityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			IFWVisualHostControl source = (IFWVisualHostControl)d;
			Visibility oldValue = (Visibility)e.OldValue;
			// Reading through the property gives the effective value, which is what the visibility
			// logic compares against.
			Visibility newValue = source.AwaitedVisibility;
			source.OnAwaitedVisibilityChanged(oldValue, newValue);
		}

		#endregion

		#region ServicesLocator property

		/// <summary>
		/// Identifies the <see cref="ServicesLocator"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty ServicesLocatorProperty =
			DependencyProperty.Register(
				"ServicesLocator",
				typeof(IIFWServicesLocator),
				typeof(IFWVisualHostControl),
				new FrameworkPropertyMetadata(
					default(IIFWServicesLocator),
					new PropertyChangedCallback(OnServicesLocatorChanged)));

		/// <summary>
		/// Gets or sets the <see cref="ServicesLocator"/> property. 
		/// This dependency property indicates the services locator being used by this component.
		/// </summary>
		[Description("Gets or sets the ServicesLocator property. " + 
			"This dependency property indicates the services locator being used by this component.")]
		[Category("IFWVisualHostControl Properties")]
		public IIFWServicesLocator ServicesLocator
		{
			get { return (IIFWServicesLocator)GetValue(ServicesLocatorProperty); }
			set { SetValue(ServicesLocatorProperty, value); }
		}

		/// <summary>
		/// <see cref="ServicesLocatorProperty"/> property changed handler.
		/// </summary>
		/// <param name="d">VisualControl that changed its Visual.</param>
		/// <param name="e">DependencyPropertyChangedEventArgs.</param>
		private static void OnServicesLocatorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			IFWVisualHostControl source = (IFWVisualHostControl)d;
			IIFWServicesLocator oldValue = (IIFWServicesLocator)e.OldValue;
			// A null new locator is meaningful here: the handler keeps the old one so the current
			// visual control can still be released.
			IIFWServicesLocator newValue = source.ServicesLocator;
			source.OnServicesLocatorChanged(oldValue, newValue);
		}

		#endregion

		/// <summary>
		/// Constructor.
		/// </summary>
		public IFWVisualHostControl()
		{
		}

		#endregion

		#region Protected members

		/// <summary>
		/// Handler called when parent visibility changed for this control.
		/// </summary>
		/// <param name="sender">The parent.</param>
		/// <param name="e">DependencyPropertyChangedEventArgs.</param>
		protected void OnParentIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Assumes only a FrameworkElement subscribes; any other sender would fail on the
			// unsubscribe below.
			FrameworkElement source = sender as FrameworkElement;

			// Update is applied
			source.IsVisibleChanged -= OnParentIsVisibleChanged;
			// Unsubscribing first makes this a one-shot handler, so the queued visibility change
			// is flushed only once per parent show.
			GetActionsPool().FlushListItems(this);
		}

		/// <summary>
		/// Method called when <see cref="Visual"/> property is changed.
		/// </summary>
		/// <param name="oldVisual">The old visual value.</param>
		/// <param name="newVisual">The new visual value.</param>
		protected virtual void OnVisualChanged(IFWVisualVM oldVisual, IFWVisualVM newVisual)
		{
			if (oldVisual != null)
			{
				// Handlers are detached from the old visual and its view before attaching to the
				// new one, so a replaced visual can no longer trigger rebuilds of this host.
				oldVisual.ViewChanged -= OnVisualViewChanged;

				// Effects and renderer events are hooked on the view, not the visual, so they must
				// be moved whenever either the visual or its view changes.
				if (oldVisual.View != null && oldVisual.View is IFWAbstractContainableViewVM)
				{
					(oldVisual.View as IFWAbstractContainableViewVM).EffectsChanged -= OnVisualViewEffectsChanged;
				}

				if (oldVisual.View != null && oldVisual.View is IIFWRendererSelectorView)
				{
					(oldVisual.View as IIFWRendererSelectorView).SelectedRendererChanged -= OnVisualViewSelectedRendererChanged;
				}
			}

			if (newVisual != null)
			{
				newVisual.ViewChanged += OnVisualViewChanged;

				if (newVisual.View != null && newVisual.View is IFWAbstractContainableViewVM)
				{
					(newVisual.View as IFWAbstractContainableViewVM).EffectsChanged += OnVisualViewEffectsChanged;
				}

				if (newVisual.View != null && newVisual.View is IIFWRendererSelectorView)
				{
					(newVisual.View as IIFWRendererSelectorView).SelectedRendererChanged += OnVisualViewSelectedRendererChanged;
				}
			}

			// Always rebuilds, including when the new visual is null, which releases the previous
			// control.
			UpdateVisualControl();
		}

		/// <summary>
		/// Method used to react when visual view changed.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="args">View changed event arguments.</param>
		private void OnVisualViewChanged(object sender, IFWPropertyChangedEventArgs<IFWAbstractViewVM> args)
		{
			// The same view may implement both interfaces, so each subscription is moved
			// independently.
			if (args.OldValue != null && args.OldValue is IFWAbstractContainableViewVM)
			{
				(args.OldValue as IFWAbstractContainableViewVM).EffectsChanged -= OnVisualViewEffectsChanged;
			}

			if (args.OldValue != null && args.OldValue is IIFWRendererSelectorView)
			{
				(args.OldValue as IIFWRendererSelectorView).SelectedRendererChanged -= OnVisualViewSelectedRendererChanged;
			}

			if (args.NewValue != null && args.NewValue is IFWAbstractContainableViewVM)
			{
				(args.NewValue as IFWAbstractContainableViewVM).EffectsChanged += OnVisualViewEffectsChanged;
			}

			if (args.NewValue != null && args.NewValue is IIFWRendererSelectorView)
			{
				(args.NewValue as IIFWRendererSelectorView).SelectedRendererChanged += OnVisualViewSelectedRendererChanged;
			}

			// If view already exists, just update visual control
			if (args.OldValue != null && args.NewValue != null)
			{
				// Only a swap between two existing views rebuilds the control; a view appearing or
				// disappearing only refreshes the effects.
				UpdateVisualControl();
			}
			else
			{
				UpdateVisualEffects();
			}
		}

		/// <summary>
		/// Method used to react when visual view effects changed.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="args">View effect changed event arguments.</param>
		private void OnVisualViewEffectsChanged(object sender, IFWPropertyChangedEventArgs<IFWEffectsCollection> args)
		{
			// Effects are rebuilt from the whole collection each time, so the event payload is not
			// needed.
			UpdateVisualEffects();
		}

		/// <summary>
		/// Method used to react when visual view selected renderer changed.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="args">Selected renderer changed event arguments.</param>
		private void OnVisualViewSelectedRendererChanged(object sender, IFWPropertyChangedEventArgs<String> args)
		{
			// A renderer switch needs a different control type, so the control is released and
			// requested again rather than updated.
			UpdateVisualControl();
		}

		/// <summary>
		/// Method used to react when visual control view control changed.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Visual control view control changed event arguments.</param>
		protected void OnVisualControlViewControlChanged(object sender, EventArgs e)
		{
			// The effect rectangle caches the inner view control, so a new view control requires a
			// fresh brush.
			UpdateVisualEffects();
		}

		/// <summary>
		/// Method called when <see cref="ServicesLocator"/> property is changed.
		/// </summary>
		/// <param name="oldServicesLocator">The old services locator value.</param>
		/// <param name="newServicesLocator">The new services locator value.</param>
		protected virtual void OnServicesLocatorChanged(IIFWServicesLocator oldServicesLocator, IIFWServicesLocator newServicesLocator)
		{
			// When the locator is cleared while a visual is still shown, the old locator is kept
			// so cleanup can still resolve the factory that created the control.
			if (newServicesLocator == null && Visual != null)
			{
				m_refTemporaryServicesLocator = oldServicesLocator;
			}
			UpdateVisualControl();
		}

		/// <summary>
		/// Method called when <see cref="AwaitedVisibility"/> property is changed.
		/// </summary>
		/// <param name="oldAwaitedVisibility">The old awaited visibility value.</param>
		/// <param name="newAwaitedVisibility">The new awaited visibility value.</param>
		protected virtual void OnAwaitedVisibilityChanged(Visibility oldAwaitedVisibility, Visibility newAwaitedVisibility)
		{
			// Any earlier pending visibility request for this host is dropped first so only the
			// latest awaited value is applied.
			IFWDeferredActionsPool actionsPool = GetActionsPool();

			// Remove current actions from queue if present
			actionsPool.RemoveListItems(this);

			// Without a FrameworkElement parent nothing is applied, not even immediately.
			FrameworkElement refParent = Parent as FrameworkElement;
			if (refParent != null)
			{
				// If parent is not visible (anymore?), try visibility change later
				if ((Visibility == Visibility.Collapsed && newAwaitedVisibility == Visibility.Hidden) || (!refParent.IsVisible && newAwaitedVisibility != Visibility.Collapsed))
				{
					// Hiding a collapsed element, or showing under an invisible parent, is
					// deferred until layout settles or the parent becomes visible.
					if (!refParent.IsVisible)
					{
						// The handler removes itself when fired, so repeated deferrals do not
						// stack subscriptions.
						refParent.IsVisibleChanged += OnParentIsVisibleChanged;
					}

					// Add a request to try again to apply awaited visibility
					IFWDeferredActionDelegate refDeferredAction = new IFWDeferredActionDelegate(this, () =>
					{
						try
						{
							// The lambda captures newAwaitedVisibility, so a later change must
							// remove this action, as done above, or the stale value would win.
							Visibility = newAwaitedVisibility;
						}
						catch (Exception ex)
						{
                            IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Unable to change visiblity to awaited visibility.\n(Element info: IsLoaded=" + this.IsLoaded + ")", ex, IFWLogPriority.Medium);
                        }
					})
					{
						// ContextIdle runs the change after layout and rendering work already
						// queued on the dispatcher.
						Priority = DispatcherPriority.ContextIdle
					};
					actionsPool.Add(refDeferredAction);
				}
				else // Try to change visibility immediately
				{
					try
					{
						Visibility = newAwaitedVisibility;
					}
					catch (Exception ex)
					{
                        IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Unable to change visiblity to awaited visibility.\n(Element info: IsLoaded=" + this.IsLoaded + ")", ex, IFWLogPriority.Medium);
                    }
				}
			}
		}

		/// <summary>
		/// Update the visual control and the linked visual effects.
		/// </summary>
		protected void UpdateVisualControl()
		{
			// Destroy previous visual control if needed
			CleanUpVisualControl();

			// Create a visual control depending on the current visual data
			if (Visual != null && ServicesLocator != null)
			{
				// Default renderer when the view does not choose one.
				string visualForcedRenderer = "WPF 2D";
				if (Visual.View != null && Visual.View is IIFWRendererSelectorView)
				{
                    visualForcedRenderer = (Visual.View as IIFWRendererSelectorView).SelectedRenderer;
				}
				// If the chosen renderer is not supported by the view infos, the first supported
				// one is used; an empty list makes First throw.
				if (Visual.View != null && !(Visual.View.Infos as IFWViewInfos).Renderer.Contains(visualForcedRenderer))
				{
					visualForcedRenderer = (Visual.View.Infos as IFWViewInfos).Renderer.First();
				}
                // The 3D path goes through the renderer adapter and sets no ViewModel here, unlike
                // the 2D path.
                if (Visual.View != null && visualForcedRenderer == "WPF 3D")
                {
                    // Try to get extended factory service
                    m_refVisualControl = ServicesLocator.Resolve<IIFWVisualControlsFactory>().RequestVisualControlRendererAdapter((Visual.View.Infos as IFWViewInfos).Renderer.First(), Visual);
                }
                else
                {
				    // Try to create an instance of visual control
				    m_refVisualControl = ServicesLocator.Resolve<IIFWVisualControlsFactory>().RequestVisualControl(Visual);

				    if (m_refVisualControl != null)
				    {
					    // Assign control properties
					    m_refVisualControl.ViewModel = Visual;
				    }
                }
				// Index 0 keeps the visual control beneath effect containers, which are appended
				// after it.
				if (m_refVisualControl != null)
				{
					// Observe view control changes
					m_refVisualControl.ViewControlChanged += OnVisualControlViewControlChanged;

					// Insert the controls inside this host
					Children.Insert(0, m_refVisualControl as UIElement);
				}
			}

			// Update visual effects linked to the current visual
			UpdateVisualEffects();
		}

		/// <summary>
		/// Cleans up attached visual control if needed.
		/// </summary>
		protected void CleanUpVisualControl()
		{
			// Falls back to the locator kept when ServicesLocator was cleared, otherwise the
			// control could not be returned to its factory.
			IIFWServicesLocator refServicesLocator = ServicesLocator ?? m_refTemporaryServicesLocator;
			if (refServicesLocator != null && m_refVisualControl != null)
			{
				// Stop observing changes
				m_refVisualControl.ViewControlChanged -= OnVisualControlViewControlChanged;

				// Release visual control instance to factory
				refServicesLocator.Resolve<IIFWVisualControlsFactory>().ReleaseVisualControl(m_refVisualControl);

				// Clear the host
				Children.Clear();

				// Clear the old visual control reference
				m_refVisualControl = null;
				// Children.Clear also removed the effect containers, so the top reference is
				// dropped to keep it consistent.
				m_refTopEffectControl = null;
			}

			// Update visual effects linked to the current visual
			UpdateVisualEffects();
		}

		/// <summary>
		/// Update current visual effects container for the corresponding linked visual.
		/// </summary>
		protected void UpdateVisualEffects()
		{

			// Check if we have a valid visual control to process
			if (m_refVisualControl != null && m_refVisualControl.ViewControl != null)
			{
				// Check if there is some visual effect to apply on the current visual view
                if (Visual != null && Visual.View != null 
                    && Visual.View is IFWAbstractContainableViewVM 
                    && (Visual.View as IFWAbstractContainableViewVM).Effects != null)
				{
                    // Effects are applied in reverse: the last definition becomes the outermost
                    // container and the first wraps the rectangle directly.
                    IFWEffectsCollection refEffects = (Visual.View as IFWAbstractContainableViewVM).Effects;

					// Check if there is some visual effect
					if (refEffects.Count > 0)
					{
						// Change current visual opacity to use an opaque bitmap cache
                        (m_refVisualControl as FrameworkElement).Opacity = 0.001;

						// Get the current effect container
						ContentControl lastEffectControl = null;
						// Walking the existing chain lets matching containers be reused, only
						// updating their definition instead of rebuilding the whole stack.
						IFWEffectControl refEffectContainer = m_refTopEffectControl;

						// First create visual effect container
						foreach (IFWAbstractEffectDefinitionVM effectDefinition in refEffects.Reverse())
						{
							// Check if the current container already define the effect to apply
							if (IFWVisualEffectsFactory.MatchesVisualEffect(refEffectContainer, effectDefinition))
							{
								// Just update the effect definition for the container
								refEffectContainer.EffectDefinition = effectDefinition;
							}
							else // Else, create a new container and add it to the previous one
							{
								// A mismatch replaces the rest of the chain below this point,
								// since the new container starts empty.
								refEffectContainer = IFWVisualEffectsFactory.CreateVisualEffect(effectDefinition);

								if (lastEffectControl != null)
								{
									lastEffectControl.Content = refEffectContainer;
								}
								else // If there is no container available, create the top level container
								{
									// The top container is not hit-testable so touches reach the
									// near-transparent visual control underneath.
									if (m_refTopEffectControl != null)
									{
										Children.Remove(m_refTopEffectControl);
									}
									m_refTopEffectControl = refEffectContainer;
									// Disable hit test
									m_refTopEffectControl.IsHitTestVisible = false;

                                    Children.Add(m_refTopEffectControl);
								}
							}
							
							// Descends one level; a null Content ends reuse and later definitions
							// create new containers.
							lastEffectControl = refEffectContainer;
							refEffectContainer = lastEffectControl.Content as IFWEffectControl;
						}

						// Then add current visual as a brush to the last control container
						if (lastEffectControl.Content == null || !(lastEffectControl.Content is Rectangle)
							|| !((lastEffectControl.Content as Rectangle).Fill is BitmapCacheBrush
								&& ((lastEffectControl.Content as Rectangle).Fill as BitmapCacheBrush).Target == m_refVisualControl.ViewControl as Visual))
						{
							// Cleanup prepared rectangle if needed
							if (m_refEffectRectangle != null)
							{
								// Bindings are cleared so the old rectangle no longer tracks the
								// view control's size.
								BindingOperations.ClearBinding(m_refEffectRectangle, Rectangle.WidthProperty);
								BindingOperations.ClearBinding(m_refEffectRectangle, Rectangle.HeightProperty);

								m_refEffectRectangle = null;
							}

							// Create a rectangle able to fill up all the visual
                            m_refEffectRectangle = new Rectangle();
							// No stroke, so the rectangle is exactly the view control's size, e.g.
							// 400 by 300 for a 400 by 300 control.
							m_refEffectRectangle.Stroke = null;
							m_refEffectRectangle.StrokeThickness = 0;
							Binding refActualWidthBinding = new Binding("ActualWidth");
							refActualWidthBinding.Source = m_refVisualControl.ViewControl;
							m_refEffectRectangle.SetBinding(Rectangle.WidthProperty, refActualWidthBinding);
							Binding refActualHeightBinding = new Binding("ActualHeight");
							refActualHeightBinding.Source = m_refVisualControl.ViewControl;
							m_refEffectRectangle.SetBinding(Rectangle.HeightProperty, refActualHeightBinding);
                            // The brush paints the live view control, which stays at opacity 0.001
                            // so it still renders and receives input while the filtered copy is
                            // what is seen.
                            BitmapCacheBrush refBrush = new BitmapCacheBrush(m_refVisualControl.ViewControl as Visual);
							m_refEffectRectangle.Fill = refBrush;

							// Assign rectangle for the intermediate effect
							lastEffectControl.Content = m_refEffectRectangle;
						}
					}
					else // There is no visual effect, cleanup everything
					{
						// Cleanup effects containers if needed
						CleanUpEffectControls();

                        (m_refVisualControl as FrameworkElement).Opacity = 1;
					}
				}
				else // There is no visual effect, cleanup everything
				{
					// Cleanup effects containers if needed
					CleanUpEffectControls();

                    (m_refVisualControl as FrameworkElement).Opacity = 1;
				}
			}
			else
			{
				// Cleanup effects containers if needed
				CleanUpEffectControls();
			}
		}

		/// <summary>
		/// Cleanup effect control container.
		/// </summary>
		private void CleanUpEffectControls()
		{
			// Cleanup prepared rectangle if needed
			if (m_refEffectRectangle != null)
			{
				// Only the reference and bindings are dropped here; the rectangle leaves the tree
				// with the top container.
				BindingOperations.ClearBinding(m_refEffectRectangle, Rectangle.WidthProperty);
				BindingOperations.ClearBinding(m_refEffectRectangle, Rectangle.HeightProperty);

				m_refEffectRectangle = null;
			}

			// Cleanup top level visual effect container if needed
			if (m_refTopEffectControl != null)
			{
				// Removing the top container detaches the whole nested effect chain.
				Children.Remove(m_refTopEffectControl);

				m_refTopEffectControl = null;
			}
		}

		/// <summary>
		/// Get the services pool for current dispatcher.
		/// </summary>
		/// <returns>The services pool.</returns>
		protected IFWDeferredActionsPool GetActionsPool()
		{
			// All hosts on one dispatcher share this named pool, and items are keyed by host so
			// one host's actions can be removed alone.
			return IFWDeferredActionsPool.GetPoolForDispatcher(Dispatcher, "VISUALHOSTCONTROLS");
		}

		#endregion

		#region Public methods

		#region Control's Implementation
		/// <summary>
		/// Return inner visual control.
		/// </summary>
		/// <returns>Inner visual control defined as <see cref="IIFWVisualControl"/>.</returns>
		public IIFWVisualControl GetVisualControl()
		{
			// Null when no visual, no locator or the factory returned nothing.
			return m_refVisualControl;
		}
		#endregion // Control's Implementation

		#region IDisposable Members

		/// <summary>
		/// Dispose the instance after cleaning up.
		/// </summary>
		public void Dispose()
		{
			// Remove pending deferred actions
			GetActionsPool().RemoveListItems(this);

			// Cleanup visual control if present
			CleanUpVisualControl();

			// Reset visual
			Visual = null;

			// Reset services
			ServicesLocator = null;
			// The temporary locator is cleared last because setting ServicesLocator to null may
			// store it again.
			m_refTemporaryServicesLocator = null;
		}

		#endregion

		#endregion
	}
}
