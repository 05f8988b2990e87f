/*
 * Configures items added to a timeline collection. The X of a drop point, taken as a fraction of
 * the view width, becomes a start date inside the time frame parsed from the collection's
 * Viewport, and new items also get a fixed size, Y and container. Rotation is disabled, screen
 * rectangles and offsets produce empty sets, and manipulation goes to a single-item or a
 * multiple-items timeline processor depending on how many manipulators are involved. Initialize
 * stores the services locator in this class's own ServicesLocator property, which
 * ConfigureSizeOfItemAddedWithSource needs to resolve the resources library.
 */
using SellaNex.Assets.Collections.CollectionViews;
using SellaNex.Composer.Common;
using SellaNex.Presentation.Model;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Style;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.ViewModel.Visuals.Collection;
using SellaNex.ServicesLocator.Interfaces;
using Scene.Plugin.Composer;
using Scene.Plugin.Composer.Manipulation;
using Scene.Plugin.Composer.Manipulation.Managers;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media.Media3D;

namespace SellaNex.Composer.Extension.DotNet
{
    public class TimeLineCollectionManipulationManager : CollectionManipulationManager
    {
        /// <summary>
        /// This field stays null until Initialize runs.
        /// </summary>
        private IIFWServicesLocator m_refServicesLocator = null;

        public IIFWServicesLocator ServicesLocator
        {
            get { return m_refServicesLocator; }
            private set
            {
                m_refServicesLocator = value;
                NotifyPropertyChanged("ServicesLocator");
            }
        }


        public override bool ItemsSupportRotate
        {
            get { return false; }
        }


        public TimeLineCollectionManipulationManager()
        {

        }


        public override void Initialize(IIFWServicesLocator refServicesLocator, SceneManipulationManagerVM refSceneManipulationManager, CollectionVM refCollection)
        {
            base.Initialize(refServicesLocator, refSceneManipulationManager, refCollection);
            // It is set after base initialization; ConfigureSizeOfItemAddedWithSource resolves
            // services through it, so that method depends on Initialize having run.
            ServicesLocator = refServicesLocator;
        }

        public override bool SupportsDrop()
        {
            return true;
        }

        public override DesignPropertiesSet ConfigureScreenRectangleToCollection(Rect rctScreenRectangle)
        {
            return new DesignPropertiesSet();
        }

        public override DesignPropertiesSet ConfigureItemAddedAtDefaultPosition(CollectionVM refPreviousCollectionParent, ContainableVisualModel refItemBeingAdded)
        {
            DesignPropertiesSet designPropSet = new DesignPropertiesSet();

            if (ViewControl != null)
            {
                // The item is dropped at the view centre and the positional logic is reused, so an
                // 800 by 600 view uses the point (400, 300). Without a view control, nothing is
                // set.
                double dViewWidth = (ViewControl as FrameworkElement).ActualWidth;
                double dViewHeight = (ViewControl as FrameworkElement).ActualHeight;

                Point ptStartPosition = new Point(dViewWidth / 2, dViewHeight / 2);

                designPropSet.Merge(ConfigureItemAddedAtPosition(refItemBeingAdded, ptStartPosition));
            }

            return designPropSet;
        }

        public override DesignPropertiesSet ConfigureItemAddedAtPosition(ContainableVisualModel refItemBeingAdded, Point ptAddingPosition)
        {
            DesignPropertiesSet designPropSet = new DesignPropertiesSet();

            if (ViewControl != null && refItemBeingAdded != null)
            {
                double dViewWidth = (ViewControl as FrameworkElement).ActualWidth;
                double dViewHeight = (ViewControl as FrameworkElement).ActualHeight;

                PropertyModel propStartDate = refItemBeingAdded.Properties.Where(element => element.Name == "ItemStartDate" && element.Type == PartEnumType._DATA_).FirstOrDefault();

                // An item that already has an ItemStartDate data property gets no values at all.
                if (propStartDate == null)
                {
                    if (Model != null)
                    {
                        PropertyModel modelProp = Model.Properties.Where(element => element.Name == "Viewport" && element.Type == PartEnumType._DIMENSIONS_).FirstOrDefault();

                        if (modelProp != null)
                        {
                            // The Viewport dimension property's data string is parsed into a time
                            // frame; if the property is missing, no date, size or Y is set.
                            IFWTimelineViewport refViewport = IFWTimelineViewport.Parse(modelProp.Value.Data.ToString());

                            if (refViewport != null)
                            {
                                DateTime dtStartDate = new DateTime(refViewport.TimeFrameStart.Ticks);

                                // X over the view width gives the fraction of the time frame, so X
                                // 250 in a view 1000 wide is 0.25.
                                double dRelativePositionOnTimeFrame = ptAddingPosition.X / dViewWidth;

                                // The duration is scaled and added as ticks. A time frame of one
                                // day (864,000,000,000 ticks) at 0.25 puts the start 6 hours after
                                // TimeFrameStart.
                                dtStartDate = dtStartDate.AddTicks((long)(refViewport.TimeFrameDuration * dRelativePositionOnTimeFrame));

                                designPropSet.SetExplicitPropertyValue("Start date", "Container", dtStartDate);

                                // New timeline items are 150 by 150 and start at Y 0.
                                designPropSet.SetExplicitPropertyValue("Width", "Container", 150);
                                designPropSet.SetExplicitPropertyValue("Height", "Container", 150);
                                designPropSet.SetExplicitPropertyValue("Y", "Container", 0);
                            }
                        }


                        // Container and style are set whenever Model exists, even when no viewport
                        // was found.
                        designPropSet.Container = "Default";
                        designPropSet.ContainerStyle = "";
                    }
                }
            }

            return designPropSet;
        }

        public override DesignPropertiesSet ConfigureSizeOfItemAddedWithSource(ContainableVisualModel refItemBeingAdded)
        {
            DesignPropertiesSet designPropSet = new DesignPropertiesSet();

            // NaN means that no resource size has been found; the last resource property with a
            // known size wins.
            double dResourceWidth = double.NaN;
            double dResourceHeight = double.NaN;

            foreach (PropertyModel propModel in refItemBeingAdded.Properties)
            {
                if (propModel.Value is ResourcePropertyValueModel)
                {
                    Composer.Contracts.Services.IResourcesLibraryService refResourceService = ServicesLocator.Resolve<Composer.Contracts.Services.IResourcesLibraryService>();

                    Composer.Common.DesignResourceDefinition refResource = refResourceService.GetResourceByModel((propModel.Value as ResourcePropertyValueModel).Resource);

                    if (refResource != null && refResource.OriginalSize != System.Windows.Size.Empty)
                    {
                        dResourceWidth = refResource.OriginalSize.Width;
                        dResourceHeight = refResource.OriginalSize.Height;

                        if (ViewControl != null)
                        {
                            // The size is shrunk to fit the view and keeps its aspect ratio: 2000
                            // by 1000 in 800 by 600 gives ratio 0.4, so 800 by 400. The values are
                            // not rounded.
                            if ((dResourceWidth > (ViewControl as FrameworkElement).ActualWidth) || (dResourceHeight > (ViewControl as FrameworkElement).ActualHeight))
                            {
                                double dWidthRatio = (ViewControl as FrameworkElement).ActualWidth / dResourceWidth;
                                double dHeightRatio = (ViewControl as FrameworkElement).ActualHeight / dResourceHeight;

                                double dRatio = Math.Min(dWidthRatio, dHeightRatio);

                                dResourceWidth = dResourceWidth * dRatio;
                                dResourceHeight = dResourceHeight * dRatio;
                            }
                        }
                    }
                }
            }

            if (!double.IsNaN(dResourceWidth) && !double.IsNaN(dResourceHeight))
            {
                PropertyModel propPosWidth = refItemBeingAdded.Properties.Where(element => element.Name == "Width" && element.Type == PartEnumType._DATA_).FirstOrDefault(); ;
                PropertyModel propPosHeight = refItemBeingAdded.Properties.Where(element => element.Name == "Height" && element.Type == PartEnumType._DATA_).FirstOrDefault();

                // The size is written only when the item has neither a Width nor a Height data
                // property; without a resource size, nothing is written.
                if (propPosWidth == null && propPosHeight == null)
                {
                    designPropSet.SetExplicitPropertyValue("Width", "Container", dResourceWidth);
                    designPropSet.SetExplicitPropertyValue("Height", "Container", dResourceHeight);
                }
            }

            return designPropSet;
        }

        public override DesignPropertiesSet ConfigureItemWithOffset(ContainableVisualModel refItem, Point ptOffset)
        {
            // Offsets are ignored for timeline items.
            return new DesignPropertiesSet();
        }

        protected override ManipulationProcessor PrepareManipulationProcessor(System.Collections.Generic.List<VisualManipulator> lstManipulators)
        {
            // Exactly one manipulator goes to the single-item processor; zero or several go to the
            // multiple-items processor.
            if (lstManipulators.Count() == 1)
                return new TimelineSingleItemManipulationProcessor(this, lstManipulators);
            else
                return new TimelineMultipleItemsManipulationProcessor(this, lstManipulators);
        }

        public override Scene.Plugin.Composer.Controls.ManipulationManagerAdornerController GetAdornerController()
        {
            // No control type is given for the adorner controller, only the true flag.
            return new CollectionManipulationManagerAdornerController(this, null, true);
        }
    }
}
