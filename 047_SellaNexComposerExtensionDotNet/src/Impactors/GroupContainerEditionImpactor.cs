/*
 * Properties-view impactor that shows the Z, VerticalViewAngle and HorizontalViewAngle editors
 * only when the edited composite renders with the "WPF 3D" renderer, and hides them otherwise.
 * Initialize stores the composite and the properties view, then applies that visibility once.
 * Nothing is subscribed, so visibility is computed only during Initialize. Clear only drops both
 * references.
 */
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator.Interfaces;


namespace SellaNex.Composer.Extension.DotNet.Impactors
{
    /// <summary>
    /// Summary description for GroupContainerEditionImpactor.
    /// </summary>
    public class GroupContainerEditionImpactor : SellaNex.Composer.Common.Interfaces.IPropertiesViewImpactor
    {
        #region Composite
        /// <summary>
        /// Contient la représentation Design
        /// </summary>
        public DesignLocalCompositeVM Composite
        {
            get;
            set;
        }

        public SellaNex.Composer.Common.PropertiesViewVM PropertiesView         
        {
            get;
            set;
        }
        #endregion

        #region Initialization 
        /// <summary>
        /// Composite must be assigned before UpdatePerspectiveProperties runs, because
        /// Support3DMode reads it; refPropertiesView must be non-null, because its editors are
        /// looked up without a check.
        /// </summary>
        public void Initialize(SellaNex.Composer.Common.DesignLocalCompositeVM refComposite, SellaNex.Composer.Common.PropertiesViewVM refPropertiesView)
        {
            ////INITIALIZE
            this.Composite = refComposite;     

            this.PropertiesView = refPropertiesView;

            this.UpdatePerspectiveProperties();

            return;
        }
        #endregion

        public void Clear()
        {
            this.Composite = null;
            this.PropertiesView = null;
        }

        #region IFWViewItem events implementation

        /// <summary>
        /// Shows the perspective editors (Z and view angles) only when the 3D renderer is used
        /// </summary>
        private void UpdatePerspectiveProperties()
        {
            bool isPerspectiveGroupContainer = this.Support3DMode();

            // Each editor missing from the view is skipped; every editor that is found gets the
            // same flag.
            SellaNex.Composer.Common.NamedValueViewVM zEditor = this.PropertiesView.GetPropertyEditor("Z", null);
            
            if(zEditor != null)
            {
                zEditor.IsVisible = isPerspectiveGroupContainer;
            }

            zEditor = this.PropertiesView.GetPropertyEditor("VerticalViewAngle", null);
            
            if(zEditor != null)
            {
                zEditor.IsVisible = isPerspectiveGroupContainer;
            }

            zEditor = this.PropertiesView.GetPropertyEditor("HorizontalViewAngle", null);
            
            if(zEditor != null)
            {
                zEditor.IsVisible = isPerspectiveGroupContainer;
            }
        }
	    
		/// <summary>
		/// There are two cases. A composite whose visual context is a TemplateContext takes the
		/// renderer requested on its ancestor collection's group collection view. Any other
		/// composite takes the current renderer context of its own runtime visual. Any missing link
		/// along either path returns false.
		/// </summary>
		protected bool Support3DMode()
		{
			if(this.Composite != null && this.Composite.Definition != null && this.Composite.ServicesLocator != null && this.Composite.Model != null && this.Composite.Model is VisualModel)
			{
				// Check if is in an galery item template
				if((this.Composite.Model as VisualModel).VisualContext is TemplateContext)
				{
					VisualModel refModel = this.Composite.Model as VisualModel;
					// Get parent collection
					CollectionModel collec = refModel.FindAncestor<CollectionModel>();
					
					if(collec != null)
					{
						IIFWServicesLocator serviceLocator = this.Composite.ServicesLocator;
						IDesignCompositeManager manager = serviceLocator.Resolve<IDesignCompositeManager>();
						// The lookup takes a reference tagged "GCEI_Support3DMode"; it is released
						// right after the runtime instance is read, whether or not the cast below
						// succeeds.
						DesignLocalCompositeVM designComposite = manager.GetDesignComposite(collec, "GCEI_Support3DMode");

						if(designComposite != null && designComposite.Definition != null && designComposite.Definition.RuntimeInstanceId != null)			
						{
							SellaNex.Assets.Collections.IFWCollectionVM instCollecVM = designComposite.Definition.RuntimeInstanceId as SellaNex.Assets.Collections.IFWCollectionVM;
              
                            designComposite.RemoveReference("GCEI_Support3DMode");

							if(instCollecVM != null)
							{
								SellaNex.Assets.Collections.IFWCollectionViewVM collecView = instCollecVM.CollectionView;

								if(collecView != null && collecView.Infos != null && collecView.Infos is SellaNex.Assets.Infos.IFWCollectionViewInfos)
								{
									string[] renderingInfos = (collecView.Infos as SellaNex.Assets.Infos.IFWCollectionViewInfos).Renderer;

									// Only a group collection view qualifies, and the renderer
									// must match "WPF 3D" exactly, as a case-sensitive string
									// comparison.
									if(collecView is SellaNex.Assets.Collections.CollectionViews.IFWGroupCollectionViewVM && (collecView as SellaNex.Assets.Collections.CollectionViews.IFWGroupCollectionViewVM).RequestedRenderer == "WPF 3D")
									{
										return true;
									}
								}
							}
						}
					}
				}
				else if(this.Composite.Definition.RuntimeInstanceId != null && this.Composite.Definition.RuntimeInstanceId is SellaNex.Assets.Visuals.IFWVisualVM)
				{
					// Non-template case: true only when the runtime instance is a visual whose
					// current renderer context equals "WPF 3D".
					return ((SellaNex.Assets.Visuals.IFWVisualVM)this.Composite.Definition.RuntimeInstanceId).CurrentRendererContext == "WPF 3D";
				}
			}

			return false;
		}
        #endregion

    }
}
