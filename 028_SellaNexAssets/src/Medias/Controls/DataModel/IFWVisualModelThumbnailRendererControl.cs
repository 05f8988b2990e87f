/*
 * Shows a thumbnail for one visual model. The Visual is either set directly or picked as the first
 * visual that VisualsCollectionSource returns for Role, and a pair of flags then blocks direct
 * sets. Each Visual change resolves the visual's source Uri into a domain component and holds it
 * in the read-only DomainComponent, adding a reference on resolve and removing it on replacement.
 * Changes to DomainComponent, ServicesLocator or the template rerun the Prepare methods, which
 * fill the three optional template parts. Unloading disposes the control.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SellaNex.Assets.Contracts;
using SellaNex.Assets.Features.Contracts;
using SellaNex.Assets.Medias.AssetViewControls;
using SellaNex.Assets.Medias.AssetViews;
using SellaNex.DataModel.Attributes;
using SellaNex.DataModel.Interfaces;
using SellaNex.Interfaces;
using SellaNex.IO;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Assets.Services;
using SellaNex.Assets.Services.UriResolving;

namespace SellaNex.Assets.Medias.Controls.DataModel
{
	[TemplatePart(Name = "PART_MediaIcon", Type = typeof(IFWDefaultIconViewControl))]
	[TemplatePart(Name = "PART_RoleIcon", Type = typeof(System.Windows.Controls.Image))]
	[TemplatePart(Name = "PART_Thumbnail", Type = typeof(IFWDefaultThumbnailableViewControl))]
	public class IFWVisualModelThumbnailRendererControl : System.Windows.Controls.Control, IIFWServicesClient, IDisposable
	{
		#region Visuals Collection Source property

		/// <summary>
		/// A non-null collection picks the first visual for Role when Role is non-empty. A null
		/// collection clears Visual only when a collection pick set it.
		/// </summary>
		public static readonly DependencyProperty VisualsCollectionSourceProperty = DependencyProperty.Register("VisualsCollectionSource", typeof(IIFWVisualsCollection), typeof(IFWVisualModelThumbnailRendererControl), new FrameworkPropertyMetadata(null, OnVisualsCollectionSourceChanged));

		public IIFWVisualsCollection VisualsCollectionSource
		{
			get
			{
				return (IIFWVisualsCollection) this.GetValue(VisualsCollectionSourceProperty);
			}

			set
			{
				this.SetValue(VisualsCollectionSourceProperty, value);
			}
		}

		private static void OnVisualsCollectionSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var thisInstance = (IFWVisualModelThumbnailRendererControl) d;
			var oldValue = (IIFWVisualsCollection) e.OldValue;
			var newValue = thisInstance.VisualsCollectionSource;
			thisInstance.OnVisualsCollectionSourceChanged(oldValue, newValue);
		}

		/// <summary>
		/// A non-null source with no matching visuals leaves Visual and both flags untouched.
		/// m_bInternalVisualChange is raised before the assignment so OnVisualChanged accepts it.
		/// The lock flag is set only afterwards, because OnVisualChanged reads it. Example: a
		/// collection returning three visuals for Role makes Visual the first one and locks out
		/// direct sets.
		/// </summary>
		protected virtual void OnVisualsCollectionSourceChanged(IIFWVisualsCollection oldVisualsCollectionSource, IIFWVisualsCollection newVisualsCollectionSource)
		{
			if (newVisualsCollectionSource != null)
			{
				if (!string.IsNullOrEmpty(Role))
				{
					var list = newVisualsCollectionSource.GetVisualsByRoleGUID(Role);
					if (list != null && list.Count > 0)
					{
						m_bInternalVisualChange = true;
						this.Visual = list.First();
						m_bVisualSetByVisualsCollectionAndRole = true;
					}
				}
			}
			else if (m_bVisualSetByVisualsCollectionAndRole)
			{
				m_bInternalVisualChange = true;
				this.Visual = null;
				m_bVisualSetByVisualsCollectionAndRole = false;
			}
		}

		#endregion

		#region Role property

		public static readonly DependencyProperty RoleProperty = DependencyProperty.Register("Role", typeof(string), typeof(IFWVisualModelThumbnailRendererControl), new FrameworkPropertyMetadata(null, OnRoleChanged, CoerceRole));

		public string Role
		{
			get
			{
				return (string) this.GetValue(RoleProperty);
			}

			set
			{
				this.SetValue(RoleProperty, value);
			}
		}

		private static void OnRoleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var thisInstance = (IFWVisualModelThumbnailRendererControl) d;
			var oldValue = (string) e.OldValue;
			var newValue = thisInstance.Role;
			thisInstance.OnRoleChanged(oldValue, newValue);
		}

		/// <summary>
		/// Mirrors the collection handler. A role set before any collection does nothing until a
		/// collection arrives and makes the pick.
		/// </summary>
		protected virtual void OnRoleChanged(string oldRole, string newRole)
		{
			if (!string.IsNullOrEmpty(newRole))
			{
				if (VisualsCollectionSource != null)
				{
					var list = VisualsCollectionSource.GetVisualsByRoleGUID(newRole);
					if (list != null && list.Count > 0)
					{
						m_bInternalVisualChange = true;
						this.Visual = list.First();
						m_bVisualSetByVisualsCollectionAndRole = true;
					}
				}
			}
			else if (m_bVisualSetByVisualsCollectionAndRole)
			{
				m_bInternalVisualChange = true;
				this.Visual = null;
				m_bVisualSetByVisualsCollectionAndRole = false;
			}
		}

		private static object CoerceRole(DependencyObject d, object value)
		{
			var thisInstance = (IFWVisualModelThumbnailRendererControl) d;
			return (string) value;
		}

		#endregion

		#region Visual property

		public static readonly DependencyProperty VisualProperty = DependencyProperty.Register("Visual", typeof(IFWVisualModel), typeof(IFWVisualModelThumbnailRendererControl), new FrameworkPropertyMetadata(null, OnVisualChanged, CoerceVisual));

		public IFWVisualModel Visual
		{
			get
			{
				return (IFWVisualModel) this.GetValue(VisualProperty);
			}

			set
			{
				this.SetValue(VisualProperty, value);
			}
		}

		private static void OnVisualChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var thisInstance = (IFWVisualModelThumbnailRendererControl) d;
			var oldValue = (IFWVisualModel) e.OldValue;
			var newValue = thisInstance.Visual;
			thisInstance.OnVisualChanged(oldValue, newValue);
		}

		/// <summary>
		/// Throws when Visual is assigned from outside while a collection-and-role pick is in
		/// force. PrepareDomainForVisual may change DomainComponent, whose handler refreshes every
		/// part. PrepareRoleIcon is still called here because Visual can change while
		/// DomainComponent stays the same, for example when ServicesLocator is null.
		/// </summary>
		protected virtual void OnVisualChanged(IFWVisualModel oldVisual, IFWVisualModel newVisual)
		{
			if (m_bVisualSetByVisualsCollectionAndRole && !m_bInternalVisualChange)
				throw new System.InvalidOperationException("Visual property can't be set explicitly if VisualsCollectionSource and Role have been set before.");
			PrepareDomainForVisual();
			PrepareRoleIcon();
			m_bInternalVisualChange = false;
		}

		private static object CoerceVisual(DependencyObject d, object value)
		{
			var thisInstance = (IFWVisualModelThumbnailRendererControl) d;
			return (IFWVisualModel) value;
		}

		#endregion

		#region Services locator property

		public static readonly DependencyProperty ServicesLocatorProperty = DependencyProperty.Register("ServicesLocator", typeof(IIFWServicesLocator), typeof(IFWVisualModelThumbnailRendererControl), new FrameworkPropertyMetadata(null, OnServicesLocatorChanged));

		public IIFWServicesLocator ServicesLocator
		{
			get
			{
				return (IIFWServicesLocator) this.GetValue(ServicesLocatorProperty);
			}

			set
			{
				this.SetValue(ServicesLocatorProperty, value);
			}
		}

		private static void OnServicesLocatorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var thisInstance = (IFWVisualModelThumbnailRendererControl) d;
			var oldValue = (IIFWServicesLocator) e.OldValue;
			var newValue = thisInstance.ServicesLocator;
			thisInstance.OnServicesLocatorChanged(oldValue, newValue);
		}

		/// <summary>
		/// A new locator may resolve a Visual that was skipped for lack of one. The explicit
		/// Prepare calls also cover the case where DomainComponent ends up unchanged and its
		/// handler does not run.
		/// </summary>
		protected virtual void OnServicesLocatorChanged(IIFWServicesLocator oldServicesLocator, IIFWServicesLocator newServicesLocator)
		{
			PrepareDomainForVisual();
			PrepareThumbnail();
			PrepareMediaIcon();
			PrepareRoleIcon();
		}

		#endregion

		#region DomainComponent property

		/// <summary>
		/// Read-only to callers; only SetDomainComponent, called from PrepareDomainForVisual and
		/// Dispose, changes it.
		/// </summary>
		public IIFWContract DomainComponent
		{
			get
			{
				return (IIFWContract) this.GetValue(DomainComponentProperty);
			}
		}

		private static readonly DependencyPropertyKey DomainComponentPropertyKey = DependencyProperty.RegisterReadOnly("DomainComponent", typeof(IIFWContract), typeof(IFWVisualModelThumbnailRendererControl), new FrameworkPropertyMetadata(null, OnDomainComponentChanged));
		public static readonly DependencyProperty DomainComponentProperty = DomainComponentPropertyKey.DependencyProperty;

		protected void SetDomainComponent(IIFWContract value)
		{
			this.SetValue(DomainComponentPropertyKey, value);
		}

		private static void OnDomainComponentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var thisInstance = (IFWVisualModelThumbnailRendererControl) d;
			var oldValue = (IIFWContract) e.OldValue;
			var newValue = thisInstance.DomainComponent;
			thisInstance.OnDomainComponentChanged(oldValue, newValue);
		}

		/// <summary>
		/// RemoveReference pairs with the AddReference made when the old component was resolved. A
		/// null new component leaves no thumbnail view model and a visible media icon with no
		/// iconable.
		/// </summary>
		protected virtual void OnDomainComponentChanged(IIFWContract oldDomainComponent, IIFWContract newDomainComponent)
		{
			if (oldDomainComponent != null)
				oldDomainComponent.RemoveReference();

			PrepareThumbnail();
			PrepareMediaIcon();
			PrepareRoleIcon();
		}

		#endregion

		#region Show icon property

		public static readonly DependencyProperty ShowIconProperty = DependencyProperty.Register("ShowIcon", typeof(bool), typeof(IFWVisualModelThumbnailRendererControl), new FrameworkPropertyMetadata(false, OnShowIconChanged));

		public bool ShowIcon
		{
			get
			{
				return (bool) this.GetValue(ShowIconProperty);
			}

			set
			{
				this.SetValue(ShowIconProperty, value);
			}
		}

		private static void OnShowIconChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var thisInstance = (IFWVisualModelThumbnailRendererControl) d;
			var oldValue = (bool) e.OldValue;
			var newValue = thisInstance.ShowIcon;
			thisInstance.OnShowIconChanged(oldValue, newValue);
		}

		protected virtual void OnShowIconChanged(bool oldShowIcon, bool newShowIcon)
		{
			UpdateRoleIconVisibility();
		}

		#endregion

		public IFWVisualModelThumbnailRendererControl()
		{
			// Disposing on Unloaded drops the domain component and its reference once the control
			// leaves the visual tree.
			this.Unloaded += OnUnloaded;
		}

		protected virtual void OnUnloaded(object sender, RoutedEventArgs e)
		{
			Dispose();
		}

		/// <summary>
		/// Parts are fetched with as, so a missing or mistyped part stays null and is skipped by
		/// every Prepare method. All parts are filled here because property changes made before the
		/// template existed had no parts to update.
		/// </summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			m_refPARTThumbnail = this.GetTemplateChild("PART_Thumbnail") as IFWDefaultThumbnailableViewControl;
			m_refPARTMediaIcon = this.GetTemplateChild("PART_MediaIcon") as IFWDefaultIconViewControl;
			m_refPARTRoleIcon = this.GetTemplateChild("PART_RoleIcon") as System.Windows.Controls.Image;

			PrepareThumbnail();
			PrepareMediaIcon();
			UpdateRoleIconVisibility();
			PrepareRoleIcon();
		}

		/// <summary>
		/// Runs only when Visual, its Source and ServicesLocator are all present; otherwise
		/// DomainComponent keeps its value. DomainComponent becomes null when RuntimeData is not a
		/// Uri, or when no resolution or component is found. Only the first compliant resolution is
		/// resolved. A found component gets AddReference before it is stored, and the results are
		/// disposed either way.
		/// </summary>
		protected virtual void PrepareDomainForVisual()
		{
			IIFWContract obtainedDomainComponent = null;

			if (Visual != null && Visual.Source != null && this.ServicesLocator != null)
			{
				object dataSource = Visual.Source.RuntimeData;

				if (dataSource is Uri)
				{
					var uri = (Uri)dataSource;
					var resolver = this.ServicesLocator.Resolve<IIFWUriResolver>();
					var config = new IFWUriResolutionConfiguration(true, false);
					var listOfResolvedInfos = resolver.GetCompliantResolutions(uri, null, config);
					if (listOfResolvedInfos != null && listOfResolvedInfos.Count > 0)
					{
						var resolvedInfos = listOfResolvedInfos[0];
						var resolutionResults = resolver.Resolve(resolvedInfos);
						if (resolutionResults != null)
						{
							if (resolutionResults.DomainComponent != null)
							{
								obtainedDomainComponent = resolutionResults.DomainComponent;
								obtainedDomainComponent.AddReference();
							}

							resolutionResults.Dispose();
						}
					}
				}

				SetDomainComponent(obtainedDomainComponent);
			}
		}

		protected void PrepareThumbnail()
		{
			if (m_refPARTThumbnail != null)
			{
				// A thumbnailable component gets a fresh view model on each call; anything else,
				// including null, clears the part.
				if	(DomainComponent is IIFWThumbnailable)
				{
					m_refPARTThumbnail.Interface	= new IFWDefaultThumbnailableViewVM { DomainComponent = DomainComponent as IIFWThumbnailable };
				}
				else
				{
					m_refPARTThumbnail.Interface	= null;
				}
			}
		}

		protected void PrepareRoleIcon()
		{
			if (m_refPARTRoleIcon != null)
			{
				if	(Visual != null && Visual.Role != null && Visual.Role.Icon != null && Visual.Role.Icon.RuntimeData != null)
				{
					m_refPARTRoleIcon.Source	= IFWFileHelper.GetBitmapFromUri(Visual.Role.Icon.RuntimeData as Uri);
				}
				else
				{
					m_refPARTRoleIcon.Source	= null;
				}
			}
		}

		protected void UpdateRoleIconVisibility()
		{
			if (m_refPARTRoleIcon != null)
			{
				m_refPARTRoleIcon.Visibility	= ShowIcon ? Visibility.Visible : Visibility.Collapsed;
			}
		}

		/// <summary>
		/// The media icon and the thumbnail exclude each other: a thumbnailable component collapses
		/// the icon. Any other component, or none, shows the icon, with Iconable null unless the
		/// component is iconable.
		/// </summary>
		protected void PrepareMediaIcon()
		{
			if (m_refPARTMediaIcon != null)
			{
				var iconableDomain = DomainComponent as IIFWIconable;
				m_refPARTMediaIcon.Iconable = iconableDomain;

				if (DomainComponent is IIFWThumbnailable)
				{
					m_refPARTMediaIcon.Visibility = Visibility.Collapsed;
				}
				else
				{
					m_refPARTMediaIcon.Visibility = Visibility.Visible;
				}
			}
		}

		protected void ReleaseThumbnail()
		{
			if (m_refPARTThumbnail != null)
				m_refPARTThumbnail.Interface = null;
		}

		/// <summary>
		/// The role icon reference is dropped before SetDomainComponent(null). The handler that
		/// follows therefore resets the thumbnail and the media icon, removes the old component's
		/// reference, and skips the role icon. Role icon updates then do nothing until the template
		/// is applied again.
		/// </summary>
		public virtual void Dispose()
		{
			ReleaseThumbnail();
			m_refPARTRoleIcon = null;
			SetDomainComponent(null);
		}

		/// <summary>
		/// Set when Visual came from VisualsCollectionSource and Role; while set, outside
		/// assignments to Visual throw.
		/// </summary>
		protected bool m_bVisualSetByVisualsCollectionAndRole;
		/// <summary>
		/// Raised just before an internal Visual assignment and reset by OnVisualChanged, marking
		/// the change as coming from this class.
		/// </summary>
		protected bool m_bInternalVisualChange;
		protected IIFWContract m_refDomainComponent;
		protected IFWDefaultThumbnailableViewControl m_refPARTThumbnail;
		protected IFWDefaultIconViewControl m_refPARTMediaIcon;
		protected System.Windows.Controls.Image m_refPARTRoleIcon;
	}
}
