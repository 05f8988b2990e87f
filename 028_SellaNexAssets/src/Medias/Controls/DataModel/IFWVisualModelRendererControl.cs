/*
 * Shows the asset for a visual model by giving the model's source URI to a presenter taken from
 * the control template. The visual either comes from the Visual property set directly, or from
 * VisualsCollectionSource and Role. Whenever either of those two changes and both are usable, the
 * first visual returned for the role is assigned to Visual. Two flags keep the two modes apart,
 * and an outside assignment to Visual while a derived visual is in place throws
 * InvalidOperationException. OnApplyTemplate repeats the URI push, because Visual may be set
 * before the template part exists.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using SellaNex.Assets.Containers;
using SellaNex.Assets.Controls;
using SellaNex.Assets.Templates.Asset;
using SellaNex.DataModel.Attributes;
using SellaNex.DataModel.Interfaces;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Assets.Medias.Controls.DataModel
{
    ///<summary>This control displays asset corresponding to visual model set in its Visual Property or in VisualsCollectionSource/Role pair of properties</summary>
    [TemplatePart(Name = "PART_AssetPresenter", Type = typeof(IFWAssetPresenter))]
    public class IFWVisualModelRendererControl : Control, IIFWServicesClient
    {
        /// <summary>
        /// True while Visual holds a value chosen from VisualsCollectionSource and Role. It is set
        /// after that assignment and cleared when the collection or the role is removed.
        /// </summary>
        protected bool m_bVisualSetByVisualsCollectionAndRole;
        /// <summary>
        /// Raised just before this class assigns Visual and cleared at the end of OnVisualChanged,
        /// so it lets exactly that change pass the explicit-set check.
        /// </summary>
        protected bool m_bInternalVisualChange;

        /// <summary>
        /// Null until OnApplyTemplate finds the template part; OnVisualChanged skips the URI push
        /// while it is null.
        /// </summary>
        protected IFWAssetPresenter m_refPARTAssetPresenter;

        public IIFWVisualsCollection VisualsCollectionSource
        {
            get { return (IIFWVisualsCollection)GetValue(VisualsCollectionSourceProperty); }
            set { SetValue(VisualsCollectionSourceProperty, value); }
        }

        public static readonly DependencyProperty VisualsCollectionSourceProperty =
            DependencyProperty.Register("VisualsCollectionSource", typeof(IIFWVisualsCollection), typeof(IFWVisualModelRendererControl), new FrameworkPropertyMetadata(null, OnVisualsCollectionSourceChanged));

        /// <summary>
        /// Static WPF callback that forwards to the instance handler, reading the new value back
        /// from the property, which already holds it.
        /// </summary>
        private static void OnVisualsCollectionSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWVisualModelRendererControl target = (IFWVisualModelRendererControl)d;
            IIFWVisualsCollection oldVisualsCollectionSource = (IIFWVisualsCollection)e.OldValue;
            IIFWVisualsCollection newVisualsCollectionSource = target.VisualsCollectionSource;
            target.OnVisualsCollectionSourceChanged(oldVisualsCollectionSource, newVisualsCollectionSource);
        }

        /// <summary>
        /// With a new collection and a non-empty Role, the first visual for the role replaces
        /// Visual. If Role is empty, or the lookup returns null or no items, Visual and both flags
        /// stay as they were. Removing the collection clears Visual only when it came from a
        /// collection and role, so a directly set Visual is kept.
        /// </summary>
        protected virtual void OnVisualsCollectionSourceChanged(IIFWVisualsCollection oldVisualsCollectionSource, IIFWVisualsCollection newVisualsCollectionSource)
        {
            if (newVisualsCollectionSource != null)
            {
                if (!string.IsNullOrEmpty(Role))
                {
                    List<IFWVisualModel> lstVisuals = newVisualsCollectionSource.GetVisualsByRoleGUID(Role);
                    if (lstVisuals != null && lstVisuals.Count > 0)
                    {
                        // The internal flag has to be raised before the assignment, because
                        // OnVisualChanged runs during it and would otherwise throw once the role
                        // flag is already set.
                        m_bInternalVisualChange = true;
                        Visual = lstVisuals.First();
                        m_bVisualSetByVisualsCollectionAndRole = true;
                        return;
                    }
                }
            }
            else
            {
                if (m_bVisualSetByVisualsCollectionAndRole)
                {
                    m_bInternalVisualChange = true;
                    Visual = null;
                    m_bVisualSetByVisualsCollectionAndRole = false;
                }
            }
        }

        public string Role
        {
            get { return (string)GetValue(RoleProperty); }
            set { SetValue(RoleProperty, value); }
        }

        public static readonly DependencyProperty RoleProperty =
            DependencyProperty.Register("Role", typeof(string), typeof(IFWVisualModelRendererControl), new FrameworkPropertyMetadata(null, OnRoleChanged, CoerceRole));

        private static void OnRoleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWVisualModelRendererControl target = (IFWVisualModelRendererControl)d;
            string oldRole = (string)e.OldValue;
            string newRole = target.Role;
            target.OnRoleChanged(oldRole, newRole);
        }

        /// <summary>
        /// Mirrors the collection handler, so Role and VisualsCollectionSource can be set in either
        /// order and the lookup runs when the second one arrives. Clearing Role to null or empty
        /// resets a derived Visual to null.
        /// </summary>
        protected virtual void OnRoleChanged(string oldRole, string newRole)
        {
            if (!string.IsNullOrEmpty(newRole))
            {
                if (VisualsCollectionSource != null)
                {
                    List<IFWVisualModel> lstVisuals = VisualsCollectionSource.GetVisualsByRoleGUID(newRole);
                    if (lstVisuals != null && lstVisuals.Count > 0)
                    {
                        m_bInternalVisualChange = true;
                        Visual = lstVisuals.First();
                        m_bVisualSetByVisualsCollectionAndRole = true;
                        return;
                    }
                }
            }
            else
            {
                if (m_bVisualSetByVisualsCollectionAndRole)
                {
                    m_bInternalVisualChange = true;
                    Visual = null;
                    m_bVisualSetByVisualsCollectionAndRole = false;
                }
            }
        }

        /// <summary>
        /// Returns the value unchanged.
        /// </summary>
        private static object CoerceRole(DependencyObject d, object value)
        {
            IFWVisualModelRendererControl target = (IFWVisualModelRendererControl)d;
            return (string)value;
        }


        public IFWVisualModel Visual
        {
            get { return (IFWVisualModel)GetValue(VisualProperty); }
            set { SetValue(VisualProperty, value); }
        }

        public static readonly DependencyProperty VisualProperty =
            DependencyProperty.Register("Visual", typeof(IFWVisualModel), typeof(IFWVisualModelRendererControl), new FrameworkPropertyMetadata(null, OnVisualChanged, CoerceVisual));

        private static void OnVisualChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWVisualModelRendererControl target = (IFWVisualModelRendererControl)d;
            IFWVisualModel oldVisual = (IFWVisualModel)e.OldValue;
            IFWVisualModel newVisual = target.Visual;
            target.OnVisualChanged(oldVisual, newVisual);
        }

        /// <summary>
        /// The check uses the flags as they stood before this change, so a derived visual blocks
        /// outside assignments until the collection or role is cleared. WPF calls this only when
        /// the value actually changes, so an internal assignment of the same visual leaves
        /// m_bInternalVisualChange set until the next change.
        /// </summary>
        protected virtual void OnVisualChanged(IFWVisualModel oldVisual, IFWVisualModel newVisual)
        {
            if(m_bVisualSetByVisualsCollectionAndRole && !m_bInternalVisualChange)
            {
                throw new InvalidOperationException("Visual property can't be set explicitly if VisualsCollectionSource and Role have been set before.");
            }

            if (m_refPARTAssetPresenter != null)
            {
                if (newVisual != null &&
                    newVisual.Source != null)
                {
                    // RuntimeData that is not a Uri gives the presenter a null Uri.
                    m_refPARTAssetPresenter.Uri = (newVisual.Source.RuntimeData as Uri);
                }
                else
                {
                    m_refPARTAssetPresenter.Uri = null;
                }
            }

            // Cleared here even when no presenter exists yet, so the permission covers one change
            // only.
            m_bInternalVisualChange = false;
        }

        /// <summary>
        /// Returns the value unchanged.
        /// </summary>
        private static object CoerceVisual(DependencyObject d, object value)
        {
            IFWVisualModelRendererControl target = (IFWVisualModelRendererControl)d;
            return (IFWVisualModel)value;
        }


        public IFWAssetTemplate AssetTemplate
        {
            get { return (IFWAssetTemplate)GetValue(AssetTemplateProperty); }
            set { SetValue(AssetTemplateProperty, value); }
        }

        public static readonly DependencyProperty AssetTemplateProperty =
            DependencyProperty.Register("AssetTemplate", typeof(IFWAssetTemplate), typeof(IFWVisualModelRendererControl), new FrameworkPropertyMetadata(null, OnAssetTemplateChanged));

        private static void OnAssetTemplateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWVisualModelRendererControl target = (IFWVisualModelRendererControl)d;
            IFWAssetTemplate oldAssetTemplate = (IFWAssetTemplate)e.OldValue;
            IFWAssetTemplate newAssetTemplate = target.AssetTemplate;
            target.OnAssetTemplateChanged(oldAssetTemplate, newAssetTemplate);
        }

        /// <summary>
        /// Empty here and left virtual for derived controls, as are the ContractType,
        /// ServicesLocator and ContainerInterface hooks below.
        /// </summary>
        protected virtual void OnAssetTemplateChanged(IFWAssetTemplate oldAssetTemplate, IFWAssetTemplate newAssetTemplate)
        {
        }


        public string ContractType
        {
            get { return (string)GetValue(ContractTypeProperty); }
            set { SetValue(ContractTypeProperty, value); }
        }

        public static readonly DependencyProperty ContractTypeProperty =
            DependencyProperty.Register("ContractType", typeof(string), typeof(IFWVisualModelRendererControl), new FrameworkPropertyMetadata(null, OnContractTypeChanged));

        private static void OnContractTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWVisualModelRendererControl target = (IFWVisualModelRendererControl)d;
            string oldContractType = (string)e.OldValue;
            string newContractType = target.ContractType;
            target.OnContractTypeChanged(oldContractType, newContractType);
        }

        protected virtual void OnContractTypeChanged(string oldContractType, string newContractType)
        {
        }


        public IIFWServicesLocator ServicesLocator
        {
            get { return (IIFWServicesLocator)GetValue(ServicesLocatorProperty); }
            set { SetValue(ServicesLocatorProperty, value); }
        }

        public static readonly DependencyProperty ServicesLocatorProperty =
            DependencyProperty.Register("ServicesLocator", typeof(IIFWServicesLocator), typeof(IFWVisualModelRendererControl), new FrameworkPropertyMetadata(null, OnServicesLocatorChanged));

        private static void OnServicesLocatorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWVisualModelRendererControl target = (IFWVisualModelRendererControl)d;
            IIFWServicesLocator oldServicesLocator = (IIFWServicesLocator)e.OldValue;
            IIFWServicesLocator newServicesLocator = target.ServicesLocator;
            target.OnServicesLocatorChanged(oldServicesLocator, newServicesLocator);
        }

        protected virtual void OnServicesLocatorChanged(IIFWServicesLocator oldServicesLocator, IIFWServicesLocator newServicesLocator)
        {
        }


        public IFWContainerVM ContainerInterface
        {
            get { return (IFWContainerVM)GetValue(ContainerInterfaceProperty); }
            set { SetValue(ContainerInterfaceProperty, value); }
        }

        public static readonly DependencyProperty ContainerInterfaceProperty =
            DependencyProperty.Register("ContainerInterface", typeof(IFWContainerVM), typeof(IFWVisualModelRendererControl), new FrameworkPropertyMetadata(null, OnContainerInterfaceChanged));

        private static void OnContainerInterfaceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWVisualModelRendererControl target = (IFWVisualModelRendererControl)d;
            IFWContainerVM oldContainerInterface = (IFWContainerVM)e.OldValue;
            IFWContainerVM newContainerInterface = target.ContainerInterface;
            target.OnContainerInterfaceChanged(oldContainerInterface, newContainerInterface);
        }

        protected virtual void OnContainerInterfaceChanged(IFWContainerVM oldContainerInterface, IFWContainerVM newContainerInterface)
        {
        }

        /// <summary>
        /// The template can be applied after Visual was set, at a time when OnVisualChanged had no
        /// presenter to update, so the current Visual's URI is pushed here. A Visual without a
        /// Source leaves the presenter's Uri untouched.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            m_refPARTAssetPresenter = GetTemplateChild("PART_AssetPresenter") as IFWAssetPresenter;

            if (m_refPARTAssetPresenter != null && Visual != null && Visual.Source != null)
            {
                m_refPARTAssetPresenter.Uri = (Visual.Source.RuntimeData as Uri);
            }
        }
    }

}
