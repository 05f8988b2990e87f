/*
 * Shows the IsIn3DMode property editor only when the edited composite can be rendered in 3D.
 * Initialize stores the composite and the properties view, then runs the check once. Nothing is
 * subscribed, so the editor's visibility is not recomputed if the renderer changes later. The
 * check takes one of two routes. A visual inside a template context looks up its enclosing
 * collection and inspects that collection view's renderers. Any other visual reports its own
 * current renderer context. Clear drops both references.
 */
using System;
using System.Linq;
using SellaNex.Assets.Collections;
using SellaNex.Assets.Common;
using SellaNex.Assets.Infos;
using SellaNex.Assets.Visuals;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Interfaces;
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.Helpers;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator.Interfaces.Logger;

namespace SellaNex.Composer.Extension.DotNet.Impactors
{
    public class GroupViewEditionImpactor : IPropertiesViewImpactor
    {
        #region Properties
        
        public DesignLocalCompositeVM Composite { get; set; }

        public PropertiesViewVM PropertiesView { get; set; }

        #endregion

        #region IPropertiesViewImpactor members

        /// <summary>
        /// Order matters here: both properties must be set before UpdatePerspectiveProperties runs.
        /// That method reads PropertiesView directly and reads Composite through Support3DMode.
        /// </summary>
        public void Initialize(DesignLocalCompositeVM refComposite,
            PropertiesViewVM refPropertiesView)
        {
            Composite = refComposite;
            PropertiesView = refPropertiesView;

            UpdatePerspectiveProperties();
        }

        public void Clear()
        {
            Composite = null;
            PropertiesView = null;
        }

        /// <summary>
        /// If the view has no IsIn3DMode editor, nothing changes. Otherwise the editor is shown
        /// when the check returns true and hidden when it returns false.
        /// </summary>
        private void UpdatePerspectiveProperties()
        {
            bool supportIsIn3D = Support3DMode();
            var isIn3DModeProperty = PropertiesView.GetPropertyEditor("IsIn3DMode");
            if (isIn3DModeProperty != null)
                isIn3DModeProperty.IsVisible = supportIsIn3D;
        }

        /// <summary>
        /// Returns false in three cases: when any link in the chain is missing, when any exception
        /// is thrown (the exception is logged through IFWLoggerHelper), and when neither route
        /// finds the "WPF 3D" renderer.
        /// </summary>
        protected bool Support3DMode()
        {
            try
            {
                //Feature 7276 Make IsIn3DMode relevant only if this is a view which supports 3D

                if (Composite != null
                    && Composite.Definition != null
                    && Composite.ServicesLocator != null
                    && Composite.Model != null
                    && Composite.Model is VisualModel)
                {
                    if ((Composite.Model as VisualModel).VisualContext is TemplateContext)
                    {
                        var modelVsiual = Composite.Model as VisualModel;
                        // A templated visual is judged by the nearest CollectionModel that holds
                        // it, not by itself. Without such an ancestor, the result is false.
                        var ancestor = modelVsiual.FindAncestor<CollectionModel>(false);

                        if (ancestor != null)
                        {
                            var locator = Composite.ServicesLocator;

                            var designCompositeManager = locator.Resolve<IDesignCompositeManager>();
                            // The lookup is tagged "GVEI_Support3DMode", and the same tag is
                            // released right after the runtime instance is read. The reference is
                            // therefore held only long enough for that read.
                            var designComposite = designCompositeManager.GetDesignComposite(ancestor,
                                                                                    "GVEI_Support3DMode");

                            if (designComposite != null
                                && designComposite.Definition != null
                                && designComposite.Definition.RuntimeInstanceId != null)
                            {
                                var collectionInstance = designComposite.Definition.RuntimeInstanceId as IFWCollectionVM;
                                designComposite.RemoveReference("GVEI_Support3DMode");

                                if (collectionInstance != null)
                                {
                                    var collectionView = collectionInstance.CollectionView;

                                    if (collectionView != null
                                        && collectionView.Infos != null
                                        && collectionView.Infos is IFWCollectionViewInfos
                                        )
                                    {
                                        var infos = collectionView.Infos as IFWCollectionViewInfos;
                                        var renderers = infos.Renderer;

                                        // Because && binds tighter than ||, this is true in two
                                        // cases. The first is when the only renderer is "WPF 3D".
                                        // The second is when "WPF 3D" is one of several renderers
                                        // and the view is a renderer selector whose
                                        // RequestedRenderer is "WPF 3D". For example, renderers
                                        // ["WPF 3D"] give true whatever is requested, while ["X",
                                        // "WPF 3D"] give true only if "WPF 3D" was requested.
                                        if (renderers.Count() == 1 && renderers[0] == "WPF 3D"
                                            || renderers.Contains("WPF 3D") &&
                                            collectionView as IIFWRendererSelectorView is IIFWRendererSelectorView &&
                                            (collectionView as IIFWRendererSelectorView).RequestedRenderer ==
                                            "WPF 3D")
                                        {
                                            return true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else if (Composite.Definition.RuntimeInstanceId != null && Composite.Definition.RuntimeInstanceId is IFWVisualVM)
                        return (Composite.Definition.RuntimeInstanceId as IFWVisualVM).CurrentRendererContext == "WPF 3D";
                }
            }
            catch (Exception e)
            {
                // Errors anywhere in the lookup are logged and fall through to false. A failed
                // check therefore hides the IsIn3DMode editor instead of breaking Initialize.
                IFWLoggerHelper.WriteErrorEntry(null, "Error while checking 3d mode support.", e);
            }

            return false;
        }

        #endregion

    }
}
