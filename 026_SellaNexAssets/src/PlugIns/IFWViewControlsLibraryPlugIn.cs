/*
 * Base for plug-ins that supply view controls, mapping each asset view type and renderer name to
 * the control class that renders it. InitializePlugInRessources stores the services locator and
 * scans the assembly for types implementing the view control interface, reading the view type and
 * renderer from each type's definition attribute. CreateViewControlInstance later looks up a
 * view's runtime type and a renderer name in that two-level map. It then instantiates the control
 * and wires in the locator and the view.
 */
namespace SellaNex.Assets.PlugIns
{
    using SellaNex.Assets.Attributes;
    using SellaNex.Assets.Common;
    using SellaNex.Assets.Controls;
    using SellaNex.Assets.Librairies.PlugIns;
    using SellaNex.Helpers;
    using SellaNex.ServicesLocator.Interfaces;
    using SellaNex.ServicesLocator.Interfaces.Logger;
    using SellaNex.ServicesLocator.Interfaces.PlugIns;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    public abstract class IFWViewControlsLibraryPlugIn : IIFWViewControlsLibraryPlugIn
    {
        #region Properties

        public IIFWServicesLocator ServicesLocator { protected get; set; }

        public abstract string Name { get; }
        public abstract string Description { get; }
        public abstract string Author { get; }

        #endregion

        #region IIFWViewControlsLibraryPlugIn

        public virtual void InitializePlugInRessources(IIFWServicesLocator refServicesLocator, Assembly refAssembly)
        {
            this.ServicesLocator = refServicesLocator;
            this.PrepareViewControls(refAssembly);
        }

        public IIFWViewControl CreateViewControlInstance(IFWAbstractViewVM refView, string strRenderer)
        {
            // The lookup uses the exact runtime type, so a view whose class merely derives from a
            // registered view type finds no control.
            Type refViewType = refView.GetType();

            if (this.m_mapAssetViewTypeToRendererViewType.ContainsKey(refViewType) && this.m_mapAssetViewTypeToRendererViewType[refViewType].ContainsKey(strRenderer))
            {
                // Activator.CreateInstance requires a public parameterless constructor on the
                // control type.
                IIFWViewControl refViewControlInstance = (IIFWViewControl)Activator.CreateInstance(this.m_mapAssetViewTypeToRendererViewType[refViewType][strRenderer]);

                // The locator and view are assigned after construction, so the control's
                // constructor cannot rely on them.
                refViewControlInstance.ServicesLocator = this.ServicesLocator;
                refViewControlInstance.Interface = refView;

                return refViewControlInstance;
            }
            else
                return null;
        }

        #endregion

        #region Protected members

        protected void PrepareViewControls(Assembly refCurrentAssembly = null)
        {
            if (refCurrentAssembly == null)
                refCurrentAssembly = this.GetType().Assembly;

            //Fetch all view controls in the assembly
            var controlTypes = refCurrentAssembly.GetTypes().Where(item => item.GetInterfaces().Contains(typeof(IIFWViewControl)));

            //Register each view control type for the view type and renderer given by its definition attribute
            foreach (Type controlType in controlTypes)
            {
                // Passing false ignores inherited attributes, so each control class must carry its
                // own definition attribute.
                object[] lstAttributes = controlType.GetCustomAttributes(typeof(IFWViewControlDefinitionAttribute), false);
                if (lstAttributes.Count() != 0)
                {
                    // Only the first attribute is used when several are present.
                    IFWViewControlDefinitionAttribute refControlDefinition = lstAttributes[0] as IFWViewControlDefinitionAttribute;
                    if (refControlDefinition != null)
                    {
                        Type typAssetView = refControlDefinition.InterfaceType;
                        string strRenderer = refControlDefinition.Renderer;
                        if (!this.m_mapAssetViewTypeToRendererViewType.ContainsKey(typAssetView))
                            this.m_mapAssetViewTypeToRendererViewType[typAssetView] = new Dictionary<string, Type>();
                        // A later control for the same view and renderer replaces the earlier one.
                        this.m_mapAssetViewTypeToRendererViewType[typAssetView][strRenderer] = controlType;
                    }
                    else
                    {
                        string strMessage = "IFWViewControlsLibraryPlugIn.PrepareViewControls : In plug-in '" + this.Name + "' :"
                                          + "The control '" + controlType + "' doesn't have a first attribute of type IFWViewControlDefinitionAttribute";
                        IFWLoggerHelper.WriteDebugEntry(this.ServicesLocator, strMessage, IFWLogPriority.Low);
                    }
                }
                else if (!controlType.IsAbstract && !controlType.IsGenericType)
                {
                    string strMessage = "IFWViewControlsLibraryPlugIn.PrepareViewControls : In plug-in '" + this.Name + "' :"
                                      + "The control '" + controlType + "' doesn't define any information and, thus, is not available for presentation.";
                    IFWLoggerHelper.WriteDebugEntry(this.ServicesLocator, strMessage, IFWLogPriority.Low);
                }
            }
        }

        #endregion

        #region Protected attributes

        /// <summary>
        /// The outer key is the asset view type from the attribute, the inner key is the renderer
        /// name, and the value is the control type to instantiate.
        /// </summary>
        protected Dictionary<Type, Dictionary<string, Type>> m_mapAssetViewTypeToRendererViewType = new Dictionary<Type, Dictionary<string, Type>>();

        #endregion
    }
}
