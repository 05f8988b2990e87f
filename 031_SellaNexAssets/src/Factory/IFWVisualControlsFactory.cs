/*
 * Builds view controls for view models and pools loading and error indicators for reuse.
 * RequestVisualControl picks a control class from the view model's runtime type and links the two.
 * Renderer adapters are created by reflection from a static registry that maps renderer names to
 * types. Setting ServicesLocator re-subscribes to the runtime service, so a style-change
 * notification marks the loading indicator style stale. RequestLoadingIndicator then resolves the
 * style again through the styles library before applying its template. Released indicators go back
 * onto stacks capped at 30 each, and indicators beyond that are disposed.
 */
namespace SellaNex.Assets.Factory
{
	using System;
	using System.Collections.Generic;
	using System.Windows.Controls;
	using SellaNex.Assets.Assets;
	using SellaNex.Assets.Collections;
	using SellaNex.Assets.Controls;
	using SellaNex.Assets.Inputs;
	using SellaNex.Assets.Services;
	using SellaNex.Assets.Visuals;
	using SellaNex.MVVM.ViewModel;
	using SellaNex.ServicesLocator.Interfaces;

	public class IFWVisualControlsFactory : IIFWVisualControlsFactory
	{
		/// <summary>
		/// Pool caps: a release pushes only while the stack holds fewer than 30, so at most 30 idle
		/// indicators of each kind are kept.
		/// </summary>
		protected const int m_nMaxLoadingIndicatorsPoolItems = 30;
		protected const int m_nMaxErrorIndicatorsPoolItems = 30;

		protected IIFWServicesLocator m_refServicesLocator = null;
		protected IIFWRuntimeService m_refRuntimeService = null;
		/// <summary>
		/// Starts true so the first RequestLoadingIndicator resolves the style. It is set true
		/// again on a locator change or a runtime style change, and only
		/// UpdateLoadingIndicatorStyle clears it.
		/// </summary>
		protected bool m_bNeedUpdateLoadingIndicatorStyle = true;

		public Stack<IIFWLoadingIndicator> m_lstAvailableLoadingIndicatorsPool = new Stack<IIFWLoadingIndicator>();
		public Stack<IFWErrorIndicatorControl> m_lstAvailableErrorIndicatorsPool = new Stack<IFWErrorIndicatorControl>();

		public IIFWServicesLocator ServicesLocator
		{
			get
			{
				return m_refServicesLocator;
			}
			set
			{
				var refOldValue = m_refServicesLocator;

				// Assigning the reference already held is ignored, so the runtime service
				// subscription is not torn down and rebuilt for nothing.
				if (ValidateServicesLocatorChange(refOldValue, value))
				{
					m_refServicesLocator = value;
					HandleServicesLocatorChanged(refOldValue, m_refServicesLocator);
				}
			}
		}
		/// <summary>
		/// Subclasses can override this to veto a change; the base version rejects only an
		/// identical reference, null included.
		/// </summary>
		protected virtual bool ValidateServicesLocatorChange(IIFWServicesLocator refOldValue, IIFWServicesLocator refRequestedValue)
		{
			return refOldValue != refRequestedValue;
		}
		protected virtual void HandleServicesLocatorChanged(IIFWServicesLocator refOldValue, IIFWServicesLocator refNewValue)
		{
			m_bNeedUpdateLoadingIndicatorStyle = true;

			// Unsubscribes from the previous runtime service first, so the old locator's service
			// can no longer mark this factory's style stale.
			if (m_refRuntimeService != null)
			{
				m_refRuntimeService.LoadingIndicatorStyleChanged -= OnRuntimeStatusLoadingIndicatorStyleChanged;
				m_refRuntimeService = null;
			}

			if (refNewValue != null)
			{
				// If the new locator lacks the service, m_refRuntimeService stays null;
				// RequestLoadingIndicator checks again later in case the service has been
				// registered since.
				if (refNewValue.HasServiceForInterface<IIFWRuntimeService>())
				{
					m_refRuntimeService = refNewValue.Resolve<IIFWRuntimeService>();
					m_refRuntimeService.LoadingIndicatorStyleChanged += OnRuntimeStatusLoadingIndicatorStyleChanged;
				}
			}
		}

		private void OnRuntimeStatusLoadingIndicatorStyleChanged(object sender, IFWPropertyChangedEventArgs<string> args)
		{
			m_bNeedUpdateLoadingIndicatorStyle = true;
		}

		public Infos.IFWStyleInfos LoadingIndicatorStyle { get; set; }

		/// <summary>
		/// Static, so every factory instance shares one table keyed by renderer name.
		/// </summary>
		public static Dictionary<string, Type> s_mapRendererNamesToAdapters = new Dictionary<string, Type>();

		public virtual IIFWVisualControl RequestVisualControl(IFWVisualVM refVisual)
		{
			IIFWVisualControl refVisualControl = null;

			if (refVisual is IFWAssetVM)
			{
				// The checks run in order and the first matching type wins. A view model of none
				// of these types yields null and is left unlinked.
				refVisualControl = new IFWAssetControl(ServicesLocator) { ViewModel = refVisual };
				refVisual.VisualControl = refVisualControl;
			}
			else if (refVisual is IFWCollectionVM)
			{
				refVisualControl = new IFWCollectionControl(ServicesLocator) { ViewModel = refVisual };
				refVisual.VisualControl = refVisualControl;
			}
			else if (refVisual is IFWInputVisualVM)
			{
				refVisualControl = new IFWInputVisualControl { ServicesLocator = ServicesLocator, ViewModel = refVisual };
				refVisual.VisualControl = refVisualControl;
			}

			if (refVisualControl != null)
			{
				// Applied in every branch; the first two controls also get the locator through
				// their constructor.
				refVisualControl.ServicesLocator = ServicesLocator;
			}

			return refVisualControl;
		}

		public IIFWVisualControl RequestVisualControlRendererAdapter(string strRenderer, IFWVisualVM refVisual)
		{
			// The registered type is constructed with (services locator, visual) arguments; if it
			// does not implement IIFWVisualControl, the 'as' cast returns null.
			if (s_mapRendererNamesToAdapters.ContainsKey(strRenderer))
			{
				// Let's instanciate an instance of the adapter class
				return Activator.CreateInstance(s_mapRendererNamesToAdapters[strRenderer], ServicesLocator, refVisual) as IIFWVisualControl;
			}
			else
			{
				// This visual cannot be displayed with this renderer
				return null;
			}
		}

		public static void RegisterVisualControlRendererAdapter(string strRenderer, Type typAdapter)
		{
			// The first registration for a name wins; later registrations under the same name are
			// ignored without error.
			if (!s_mapRendererNamesToAdapters.ContainsKey(strRenderer))
			{
				s_mapRendererNamesToAdapters[strRenderer] = typAdapter;
			}
		}

		public virtual void ReleaseVisualControl(IIFWVisualControl refVisualControl)
		{
			// Visual controls are not pooled; each one is disposed on release.
			refVisualControl.Dispose();
		}

		public virtual IIFWLoadingIndicator RequestLoadingIndicator()
		{
			IIFWLoadingIndicator refLoadingIndicator = null;

			// The stack is last-in first-out, so the most recently released indicator is reused
			// first, keeping the locator it was created with.
			if (m_lstAvailableLoadingIndicatorsPool.Count > 0)
			{
				refLoadingIndicator = m_lstAvailableLoadingIndicatorsPool.Pop();
			}
			else
			{
				refLoadingIndicator = new IFWLoadingIndicatorControl();
				refLoadingIndicator.ServicesLocator = ServicesLocator;
			}

			// Refreshes the style when it is flagged stale, or when no runtime service is held yet
			// but the locator now offers one, for example a service registered after the locator
			// was assigned.
			if (m_bNeedUpdateLoadingIndicatorStyle || ((m_refRuntimeService == null) && (ServicesLocator != null) && ServicesLocator.HasServiceForInterface<IIFWRuntimeService>()))
			{
				UpdateLoadingIndicatorStyle();
			}

			// The template is applied to pooled indicators as well as new ones, so a style change
			// reaches reused indicators.
			if (LoadingIndicatorStyle != null)
			{
				(refLoadingIndicator as Control).Template = LoadingIndicatorStyle.Data as ControlTemplate;
			}

			return refLoadingIndicator;
		}

		public virtual void ReleaseLoadingIndicator(IIFWLoadingIndicator refLoadingIndicator)
		{
			// Once the pool holds 30, the returned indicator is disposed instead of kept.
			if (m_lstAvailableLoadingIndicatorsPool.Count < m_nMaxLoadingIndicatorsPoolItems)
			{
				m_lstAvailableLoadingIndicatorsPool.Push(refLoadingIndicator);
			}
			else
			{
				if (refLoadingIndicator != null)
				{
					refLoadingIndicator.Dispose();
				}
			}
		}

		protected virtual void UpdateLoadingIndicatorStyle()
		{
			// Without a locator or a styles library the style stays null, yet the flag is still
			// cleared, so no template is applied until something marks the style stale again.
			Infos.IFWStyleInfos refStyle = null;

			if ((ServicesLocator != null) && ServicesLocator.HasService<IIFWStylesLibrary>())
			{
				IIFWStylesLibrary refStylesLibrary = ServicesLocator.Resolve<IIFWStylesLibrary>();

				// Lazy subscription that covers a runtime service registered after the locator was
				// set.
				if ((m_refRuntimeService == null) && ServicesLocator.HasServiceForInterface<IIFWRuntimeService>())
				{
					m_refRuntimeService = ServicesLocator.Resolve<IIFWRuntimeService>();
					m_refRuntimeService.LoadingIndicatorStyleChanged += OnRuntimeStatusLoadingIndicatorStyleChanged;
				}

				// Looks up the named style first; the default style is used when the name is
				// empty, no runtime service is held, or the named lookup returns null.
				if ((m_refRuntimeService != null) && !string.IsNullOrEmpty(m_refRuntimeService.LoadingIndicatorStyle))
				{
					refStyle = refStylesLibrary.GetStyleByName(typeof(IIFWLoadingIndicator), m_refRuntimeService.LoadingIndicatorStyle);
				}

				if (refStyle == null)
				{
					refStyle = refStylesLibrary.GetDefaultStyle(typeof(IIFWLoadingIndicator));
				}
			}

			LoadingIndicatorStyle = refStyle;
			m_bNeedUpdateLoadingIndicatorStyle = false;
		}

		public virtual IIFWErrorIndicator RequestErrorIndicator()
		{
			IFWErrorIndicatorControl refErrorIndicator = null;

			// Unlike loading indicators, pooled error indicators get no style or template refresh.
			if (m_lstAvailableErrorIndicatorsPool.Count > 0)
			{
				refErrorIndicator = m_lstAvailableErrorIndicatorsPool.Pop();
			}
			else
			{
				refErrorIndicator = new IFWErrorIndicatorControl();
				refErrorIndicator.ServicesLocator = ServicesLocator;
			}

			return refErrorIndicator;
		}

		public virtual void ReleaseErrorIndicator(IIFWErrorIndicator refErrorIndicator)
		{
			// The pool stores concrete controls, so the interface is cast back to
			// IFWErrorIndicatorControl before it is pushed or disposed.
			var refActualControl = refErrorIndicator as IFWErrorIndicatorControl;

			if (m_lstAvailableErrorIndicatorsPool.Count < m_nMaxErrorIndicatorsPoolItems)
			{
				m_lstAvailableErrorIndicatorsPool.Push(refActualControl);
			}
			else
			{
				if (refActualControl != null)
				{
					refActualControl.Dispose();
				}
			}
		}
	}
}
