/*
 * Exported through MEF as an attachment design library plug-in. Besides a name, description and
 * author, it supplies two tables that map category names to icon resource keys: one for trigger
 * categories and one for action categories. The two tables share many entries, such as content
 * types and their matching "item" categories, but differ in places. Only triggers list timers,
 * tags, gestures, a Kinect category and YouTube. Only actions list navigation, overall experience,
 * position and the text input keyboard. Each table is built fresh on every call.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using SellaNex.Composer.Extensibility.PlugIns;

namespace SellaNex.Composer.Extensibility.PlugIn
{
  [Export(typeof(IAttachmentDesignLibraryPlugIn))]
  public class InteractivityPanelAttachementPlugIn : AttachmentDesignLibraryPlugIn
  {
    /// <summary>
    /// Display name of the plug-in.
    /// </summary>
    public override string Name
    {
      get
      {
        return "Default attachement for Design";
      }
    }

    /// <summary>
    /// Short description shown alongside the name.
    /// </summary>
    public override string Description
    {
      get
      {
        return "Plugin for attachement";
      }
    }

    /// <summary>
    /// Author text reported for the plug-in.
    /// </summary>
    public override String Author
    {
      get
      {
        return "TelveFen Composer Team";
      }
    }

    /// <summary>
    /// The gesture icon serves several trigger categories: touch and gestures, gestures, Kinect,
    /// Button and Toggle Button. Every "item" category reuses the icon of its parent content type,
    /// so a category name not listed here has no entry in this table.
    /// </summary>
    public override List<SellaNex.Composer.Extensibility.PlugIns.CategoryIconDefinition> GetTriggerCategoryIconDefinitions()
    {
      // A new list is built on each call, so a caller that changes the returned list does not
      // affect later calls.
      return new List<SellaNex.Composer.Extensibility.PlugIns.CategoryIconDefinition>()
      {
        new CategoryIconDefinition("Timers", "TimerTriggerActionIcon"),
        new CategoryIconDefinition("Touch and Gestures", "GestureTriggerActionIcon"),
        new CategoryIconDefinition("Gestures", "GestureTriggerActionIcon"),
        new CategoryIconDefinition("Kinect", "GestureTriggerActionIcon"),
        new CategoryIconDefinition("Tags", "TagTriggerActionIcon"),
        new CategoryIconDefinition("Container", "ContainerTriggerActionIcon"),
        new CategoryIconDefinition("Content", "ContentTriggerActionIcon"),
        new CategoryIconDefinition("Visibility", "VisibilityTriggerActionIcon"),
        new CategoryIconDefinition("Drag & drop", "DragAndDropTriggerActionIcon"),
        new CategoryIconDefinition("Drawing", "DrawingTriggerActionIcon"),
        new CategoryIconDefinition("Sharing queue", "ExportTriggerActionIcon"),
        new CategoryIconDefinition("Snapshot", "SmallActionSnapshotIcon"),
        new CategoryIconDefinition("Scene", "SpaceIcon"),
        new CategoryIconDefinition("Image", "SmallIFWImageIcon"),
        new CategoryIconDefinition("Video", "SmallIFWVideoIcon"),
        new CategoryIconDefinition("Audio", "SmallIFWAudioIcon"),
        new CategoryIconDefinition("Document", "SmallIFWXpsDocumentIcon"),
        new CategoryIconDefinition("Flash", "SmallIFWFlashIcon"),
        new CategoryIconDefinition("Web Browser", "SmallIFWWebIcon"),
        new CategoryIconDefinition("3D Model", "SmallIFWObject3DIcon"),
        new CategoryIconDefinition("Deep Zoom Image", "SmallIFWDeepZoomIcon"),
        new CategoryIconDefinition("Map", "SmallIFWMapIcon"),
        new CategoryIconDefinition("Text", "SmallIFWTextIcon"),
        new CategoryIconDefinition("Text Input", "SmallIFWTextFieldIcon"),
        new CategoryIconDefinition("USB Export", "SmallUSBExportIcon"),
        new CategoryIconDefinition("RichText", "SmallIFWHtmlTextIcon"),
        new CategoryIconDefinition("Asset Grid", "SmallIFWPelliculeIcon"),
        new CategoryIconDefinition("Timeline", "SmallIFWTimelineIcon"),
        new CategoryIconDefinition("Helix", "SmallIFWHelixIcon"),
        new CategoryIconDefinition("Carousel", "SmallIFWCarouselIcon"),
        new CategoryIconDefinition("Group", "SmallIFWGroupLayoutIcon"),
        new CategoryIconDefinition("Flip Chart", "SmallIFWSlideshowIcon"),
        new CategoryIconDefinition("Asset Flow", "SmallIFWAssetConveyorIcon"),
        new CategoryIconDefinition("Slide Show", "SmallIFWKenBurnsSlideshowIcon"),
        new CategoryIconDefinition("Item Picker", "SmallIFWWheelListIcon"),
        new CategoryIconDefinition("Button", "GestureTriggerActionIcon"),
        new CategoryIconDefinition("Toggle Button", "GestureTriggerActionIcon"),
        new CategoryIconDefinition("Rectangle", "SmallRectangleIcon"),
        new CategoryIconDefinition("Ellipse", "SmallEllipseIcon"),
        new CategoryIconDefinition("Linear Gauge", "SmallLinearGaugeIcon"),
        new CategoryIconDefinition("Circular Panel", "SmallCircularPanelIcon"),
        new CategoryIconDefinition("Scratch card", "SmallScratchCardIcon"),
        new CategoryIconDefinition("Webcam", "SmallIFWWebcamIcon"),
        new CategoryIconDefinition("HTML5 Greybox", "SmallIFWHTML5GreyboxIcon"),
        new CategoryIconDefinition("YouTube", "SmallIFWYoutubeIcon"),
        new CategoryIconDefinition("Asset Grid item", "SmallIFWPelliculeIcon"),
        new CategoryIconDefinition("Timeline item", "SmallIFWTimelineIcon"),
        new CategoryIconDefinition("Carousel item", "SmallIFWCarouselIcon"),
        new CategoryIconDefinition("Flip Chart item", "SmallIFWSlideshowIcon"),
        new CategoryIconDefinition("Asset Flow item", "SmallIFWAssetConveyorIcon"),
        new CategoryIconDefinition("Slide Show item", "SmallIFWKenBurnsSlideshowIcon"),
        new CategoryIconDefinition("Item Picker item", "SmallIFWWheelListIcon"),
        new CategoryIconDefinition("Circular Panel item", "SmallCircularPanelIcon"),
        new CategoryIconDefinition("Map item", "SmallIFWMapIcon"),
        new CategoryIconDefinition("Helix item", "SmallIFWHelixIcon"),
      };
    }

    /// <summary>
    /// Action categories use some names that differ from the trigger table, such as "Visibility
    /// &amp; Effects" against "Visibility", while keeping the same icon key. Button and Toggle
    /// Button have their own icons here rather than the gesture icon used for triggers.
    /// </summary>
    public override List<SellaNex.Composer.Extensibility.PlugIns.CategoryIconDefinition> GetActionCategoryIconDefinitions()
    {
      // Like the trigger table, this list is newly created on every call.
      return new List<SellaNex.Composer.Extensibility.PlugIns.CategoryIconDefinition>()
      {
        new CategoryIconDefinition("Scene-to-Scene Navigation", "NavigationActionIcon"),
        new CategoryIconDefinition("Overall Experience", "GeneralActionIcon"),
        new CategoryIconDefinition("Container", "ContainerTriggerActionIcon"),
        new CategoryIconDefinition("Drawing", "DrawingTriggerActionIcon"),
        new CategoryIconDefinition("Sharing queue", "ExportTriggerActionIcon"),
        new CategoryIconDefinition("Visibility & Effects", "VisibilityTriggerActionIcon"),
        new CategoryIconDefinition("Position, size & orientation", "PositionActionIcon"),
        new CategoryIconDefinition("Scene", "SpaceIcon"),
        new CategoryIconDefinition("Text input keyboard", "SmallActionTextInputKeyboardIcon"),
        new CategoryIconDefinition("Image", "SmallIFWImageIcon"),
        new CategoryIconDefinition("Video", "SmallIFWVideoIcon"),
        new CategoryIconDefinition("Audio", "SmallIFWAudioIcon"),
        new CategoryIconDefinition("Document", "SmallIFWXpsDocumentIcon"),
        new CategoryIconDefinition("Flash", "SmallIFWFlashIcon"),
        new CategoryIconDefinition("Web Browser", "SmallIFWWebIcon"),
        new CategoryIconDefinition("3D Model", "SmallIFWObject3DIcon"),
        new CategoryIconDefinition("Deep Zoom Image", "SmallIFWDeepZoomIcon"),
        new CategoryIconDefinition("Map", "SmallIFWMapIcon"),
        new CategoryIconDefinition("Text", "SmallIFWTextIcon"),
        new CategoryIconDefinition("Webcam", "SmallIFWWebcamIcon"),
        new CategoryIconDefinition("Rectangle", "SmallRectangleIcon"),
        new CategoryIconDefinition("Ellipse", "SmallEllipseIcon"),
        new CategoryIconDefinition("Text Input", "SmallIFWTextFieldIcon"),
        new CategoryIconDefinition("USB Export", "SmallUSBExportIcon"),
        new CategoryIconDefinition("RichText", "SmallIFWHtmlTextIcon"),
        new CategoryIconDefinition("Asset Grid", "SmallIFWPelliculeIcon"),
        new CategoryIconDefinition("Timeline", "SmallIFWTimelineIcon"),
        new CategoryIconDefinition("Helix", "SmallIFWHelixIcon"),
        new CategoryIconDefinition("Carousel", "SmallIFWCarouselIcon"),
        new CategoryIconDefinition("Group", "SmallIFWGroupLayoutIcon"),
        new CategoryIconDefinition("Flip Chart", "SmallIFWSlideshowIcon"),
        new CategoryIconDefinition("Asset Flow", "SmallIFWAssetConveyorIcon"),
        new CategoryIconDefinition("Slide Show", "SmallIFWKenBurnsSlideshowIcon"),
        new CategoryIconDefinition("Item Picker", "SmallIFWWheelListIcon"),
        new CategoryIconDefinition("Button", "SmallActionButtonIcon"),
        new CategoryIconDefinition("Snapshot", "SmallActionSnapshotIcon"),
        new CategoryIconDefinition("Toggle Button", "SmallToggleButtonIcon"),
        new CategoryIconDefinition("Linear Gauge", "SmallLinearGaugeIcon"),
        new CategoryIconDefinition("Circular Panel", "SmallCircularPanelIcon"),
        new CategoryIconDefinition("Scratch card", "SmallScratchCardIcon"),
        new CategoryIconDefinition("HTML5 Greybox", "SmallIFWHTML5GreyboxIcon"),
        new CategoryIconDefinition("Asset Grid item", "SmallIFWPelliculeIcon"),
        new CategoryIconDefinition("Timeline item", "SmallIFWTimelineIcon"),
        new CategoryIconDefinition("Carousel item", "SmallIFWCarouselIcon"),
        new CategoryIconDefinition("Flip Chart item", "SmallIFWSlideshowIcon"),
        new CategoryIconDefinition("Asset Flow item", "SmallIFWAssetConveyorIcon"),
        new CategoryIconDefinition("Slide Show item", "SmallIFWKenBurnsSlideshowIcon"),
        new CategoryIconDefinition("Item Picker item", "SmallIFWWheelListIcon"),
        new CategoryIconDefinition("Circular Panel item", "SmallCircularPanelIcon"),
        new CategoryIconDefinition("Map item", "SmallIFWMapIcon"),
        new CategoryIconDefinition("Helix item", "SmallIFWHelixIcon"),
      };

    }
  }
}
