/*
 * Describes a space view part to the composer's design surface. A static properties structure
 * groups the keyboard-input properties into one category, and GetStructureDefinition hands it out.
 * The Declare methods build custom action and trigger definitions from wrapper method and event
 * infos, which they look up by name on the composite definition for this.Part. The companion
 * DeclareIgnored methods append some of those same names to the base lists, so those members show
 * up through the custom definitions rather than the generated ones. It also adds a style property
 * and supplies an edition impactor.
 */
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Interfaces;
using SellaNex.Composer.Common.Rational;
using SellaNex.Composer.Extension.DotNet.Actions;
using SellaNex.Composer.Extension.DotNet.Impactors;
using SellaNex.Composer.Extension.DotNet.Triggers;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Composer.PropertiesManagement;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Views;
using SellaNex.ServicesLocator.Interfaces;
using System.Collections.Generic;
using System.Windows.Input;

namespace SellaNex.Composer.Extension.DotNet
{
    /// <summary>
    /// The static s_refStructure below is declared with new, so it hides the base field, and
    /// GetStructureDefinition returns this one instead. It holds one category with two
    /// subcategories. The untitled one has a null key and holds nine properties ordered 1 to 9. The
    /// style one has key 1 and holds InputBackgroundColor at order 101.
    /// </summary>
    [DesignPartScreenViewDefinition(View = "Default")]
    public class DesignSpaceViewVM : Composer.Extensibility.DesignPartScreenViewDefinitionVM
    {
        /// <summary>
        /// Properties structure definition
        /// </summary>
        protected static new PropertiesStructureDefinition s_refStructure = new PropertiesStructureDefinition(new[]
        {
            new CategoryStructureDefinition(PropertyPanelRational.POS_TEXT_INPUT_KEYBOARD, PropertyPanelRational.TITLE_TEXT_INPUT_KEYBOARD, PropertyPanelRational.ICON_TEXT_INPUT_KEYBOARD,
                new []
                {
                    new SubCategoryStructureDefinition(null, "",
                        new []
                        {   
                            new PropertyStructureDefinition(1, "AllowMoveInputControl"),
                            new PropertyStructureDefinition(2, "AllowRotateInputControl"),
                            new PropertyStructureDefinition(3, "AllowCloseInputControl"),
                            new PropertyStructureDefinition(4, "InputShowHideWithAnimation"),
                            new PropertyStructureDefinition(5, "InputLocationX"),
                            new PropertyStructureDefinition(6, "InputLocationY"),
                            new PropertyStructureDefinition(7, "ScaleFactorInputControl"),
                            new PropertyStructureDefinition(8, "ManuallyChangeInputVisibility"),
                            new PropertyStructureDefinition(9, "IsInputVisible")
                        }),

                    new SubCategoryStructureDefinition(1, PropertyPanelRational.TITLE_TEXT_INPUT_KEYBOARD_STYLE,
                        new []
                        {
                            new PropertyStructureDefinition(101, "InputBackgroundColor")
                        })
                })
        });
        /// <summary>
        /// Initializes a new instance of the <see cref="DesignSpaceViewVM"/> class.
        /// </summary>
        /// <param name="refServicesLocator">The service locator instance.</param>
        public DesignSpaceViewVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
        }

        /// <summary>
        /// Declares the custom action.
        /// </summary>
        /// <param name="refCompositeDefinition">The ref composite definition.</param>
        /// <returns></returns>
        public override List<DesignActionDefinitionVM> DeclareCustomAction(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // Each definition gets the wrapper method infos for its name on this.Part, and
            // ChangeStroke also receives PartEnumType.CompositeView. The three names here must
            // match the ones DeclareIgnoredGeneratedActions adds. If you rename one in only one
            // place, the generated action appears beside the custom one.
            List<DesignActionDefinitionVM> refDecoration = new List<DesignActionDefinitionVM> 
                {
                    new DesignDotNetChangeStrokeActionDefinition(this.ServicesLocator, refCompositeDefinition.GetWrapperMethodInfos(this.Part, "ChangeStroke"), PartEnumType.CompositeView),
                    new SpaceAnimatedMoveToActionDefinition(this.ServicesLocator, refCompositeDefinition.GetWrapperMethodInfos(this.Part, "AnimatedMoveTo")),
                    new SpaceAnimatedMoveByActionDefinition(this.ServicesLocator, refCompositeDefinition.GetWrapperMethodInfos(this.Part, "AnimatedMoveBy")),
                };

            // A new list is built on every call, so the caller may add to it or remove from it
            // without affecting later calls.
            return refDecoration;
        }

        /// <summary>
        /// Declares the custom event trigger.
        /// </summary>
        /// <param name="refCompositeDefinition">The ref composite definition.</param>
        /// <returns></returns>
        public override List<DesignTriggerDefinitionVM> DeclareCustomEventTrigger(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // Definitions are appended in this order: visual tags, keyboard, RFID, then gesture.
            // The returned list keeps that order.
            List<DesignTriggerDefinitionVM> refDecoration = new List<DesignTriggerDefinitionVM>();

            //  Collection tag
            //
            SellaNex.SystemCore.Reflection.IFWEventInfo refTouchTagDown = refCompositeDefinition.GetWrapperEventInfos(this.Part, "VisualTagDown");
            SellaNex.SystemCore.Reflection.IFWEventInfo refTouchTagMove = refCompositeDefinition.GetWrapperEventInfos(this.Part, "VisualTagMove");
            SellaNex.SystemCore.Reflection.IFWEventInfo refTouchTagUp = refCompositeDefinition.GetWrapperEventInfos(this.Part, "VisualTagUp");

            // All three visual tag events use the same trigger definition type and differ only by
            // the event info passed in.
            refDecoration.Add(new DesignVisualTagTriggerDefinitionVM(this.ServicesLocator, refTouchTagDown));
            refDecoration.Add(new DesignVisualTagTriggerDefinitionVM(this.ServicesLocator, refTouchTagMove));
            refDecoration.Add(new DesignVisualTagTriggerDefinitionVM(this.ServicesLocator, refTouchTagUp));

            //  Key
            //
            var refKeyDown = refCompositeDefinition.GetWrapperEventInfos(Part, "KeyPressed");

            // Each predefined keyboard trigger wraps the same KeyPressed event info and differs
            // only by label, description and shortcut, always with ModifierKeys.None. In WPF,
            // Key.Prior and Key.Next are Page Up and Page Down, Key.Return is Enter and Key.Back
            // is Backspace.
            refDecoration.Add(new KeyboardPredefinedTriggerDefinitionVM(ServicesLocator, refKeyDown, "Left arrow key pressed", "Raised when the Left Arrow key is pressed.", KeyboardTreeEventArgs.GetKeyboardShortcut(Key.Left, ModifierKeys.None)));
            refDecoration.Add(new KeyboardPredefinedTriggerDefinitionVM(ServicesLocator, refKeyDown, "Right arrow key pressed", "Raised when the Right Arrow key is pressed.", KeyboardTreeEventArgs.GetKeyboardShortcut(Key.Right, ModifierKeys.None)));
            refDecoration.Add(new KeyboardPredefinedTriggerDefinitionVM(ServicesLocator, refKeyDown, "Up arrow key pressed", "Raised when the Up key is pressed.", KeyboardTreeEventArgs.GetKeyboardShortcut(Key.Up, ModifierKeys.None)));
            refDecoration.Add(new KeyboardPredefinedTriggerDefinitionVM(ServicesLocator, refKeyDown, "Down arrow key pressed", "Raised when the Down key is pressed.", KeyboardTreeEventArgs.GetKeyboardShortcut(Key.Down, ModifierKeys.None)));
            refDecoration.Add(new KeyboardPredefinedTriggerDefinitionVM(ServicesLocator, refKeyDown, "Page up key pressed", "Raised when Page Up key is pressed.", KeyboardTreeEventArgs.GetKeyboardShortcut(Key.Prior, ModifierKeys.None)));
            refDecoration.Add(new KeyboardPredefinedTriggerDefinitionVM(ServicesLocator, refKeyDown, "Page down key pressed", "Raised when Page Down key is pressed.", KeyboardTreeEventArgs.GetKeyboardShortcut(Key.Next, ModifierKeys.None)));
            refDecoration.Add(new KeyboardPredefinedTriggerDefinitionVM(ServicesLocator, refKeyDown, "Home key pressed", "Raised when Home key is pressed.", KeyboardTreeEventArgs.GetKeyboardShortcut(Key.Home, ModifierKeys.None)));
            refDecoration.Add(new KeyboardPredefinedTriggerDefinitionVM(ServicesLocator, refKeyDown, "End key pressed", "Raised when End key is pressed.", KeyboardTreeEventArgs.GetKeyboardShortcut(Key.End, ModifierKeys.None)));
            refDecoration.Add(new KeyboardPredefinedTriggerDefinitionVM(ServicesLocator, refKeyDown, "Enter key pressed", "Raised when the Enter key is pressed.", KeyboardTreeEventArgs.GetKeyboardShortcut(Key.Return, ModifierKeys.None)));
            refDecoration.Add(new KeyboardPredefinedTriggerDefinitionVM(ServicesLocator, refKeyDown, "Backspace key pressed", "Raised when the Backspace key is pressed.", KeyboardTreeEventArgs.GetKeyboardShortcut(Key.Back, ModifierKeys.None)));
            refDecoration.Add(new KeyboardPredefinedTriggerDefinitionVM(ServicesLocator, refKeyDown, "Spacebar pressed", "Raised when the spacebar is pressed.", KeyboardTreeEventArgs.GetKeyboardShortcut(Key.Space, ModifierKeys.None)));

            // After the eleven predefined shortcuts comes a general keyboard trigger on the same
            // KeyPressed event.
            refDecoration.Add(new KeyboardTriggerDefinitionVM(ServicesLocator, refKeyDown));

            // RFID Tags
            //
            var refRFIDTagDetected = refCompositeDefinition.GetWrapperEventInfos(this.Part, "RFIDTagDetected");
            var refRFIDTagLost = refCompositeDefinition.GetWrapperEventInfos(this.Part, "RFIDTagLost");

            // The detected and lost triggers share a type and differ by event info, label and
            // description. DeclareIgnoredGeneratedTriggers below does not add RFIDTagDetected,
            // RFIDTagLost or GestureDetected to its list.
            refDecoration.Add(new DesignRFIDTagTriggerDefinitionVM(this.ServicesLocator, refRFIDTagDetected, "Detects a specific tag", "Raised when a specific input tag is detected."));
            refDecoration.Add(new DesignRFIDTagTriggerDefinitionVM(this.ServicesLocator, refRFIDTagLost, "Loses a specific tag", "Raised when a specific input tag is lost."));

            //  Touch Gestures
            //
            var refGestureDetected = refCompositeDefinition.GetWrapperEventInfos(this.Part, "GestureDetected");

            // A single gesture trigger wraps the GestureDetected event info.
            refDecoration.Add(new DesignTouchGestureTriggerDefinitionVM(this.ServicesLocator, refGestureDetected));

            return refDecoration;
        }

        /// <summary>
        /// Starts from the base list and appends the action names built in DeclareCustomAction, so
        /// their generated counterparts are suppressed.
        /// </summary>
        public override List<string> DeclareIgnoredGeneratedActions(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            List<string> refActionsId = base.DeclareIgnoredGeneratedActions(refCompositeDefinition);

            // ChangeStroke, AnimatedMoveTo and AnimatedMoveBy are the same strings passed to
            // GetWrapperMethodInfos in DeclareCustomAction.
            refActionsId.Add("ChangeStroke");
            refActionsId.Add("AnimatedMoveTo");
            refActionsId.Add("AnimatedMoveBy");

            return refActionsId;
        }

        /// <summary>
        /// Extends the base list with the three visual tag event names and KeyPressed, which
        /// DeclareCustomEventTrigger already covers with custom definitions.
        /// </summary>
        public override List<string> DeclareIgnoredGeneratedTriggers(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            List<string> returnedValue = base.DeclareIgnoredGeneratedTriggers(refCompositeDefinition);
            returnedValue.Add("VisualTagDown");
            returnedValue.Add("VisualTagMove");
            returnedValue.Add("VisualTagUp");
            // KeyPressed is suppressed once here, although it backs twelve custom triggers: the
            // eleven predefined shortcuts and the general keyboard trigger.
            returnedValue.Add("KeyPressed");

            return returnedValue;
        }

        /// <summary>
        /// Keeps every base property and appends a style property typed as
        /// StylablePropertyType.SpaceView.
        /// </summary>
        public override System.Collections.Generic.List<DesignPropertyDefinitionVM> DeclareCustomProperties(DesignCompositeDefinitionVM refComposite)
        {
            var list = base.DeclareCustomProperties(refComposite);
            // The services locator comes from refComposite, not from this.ServicesLocator.
            list.Add(new DesignUseExperienceStylePropertyDefinitionVM(refComposite.ServicesLocator, Presentation.Model.Services.StylablePropertyType.SpaceView));
            return list;
        }

        public override PropertiesStructureDefinition GetStructureDefinition()
        {
            // Returns the shared static instance, so every DesignSpaceViewVM and every call get
            // the same structure object. Changing it affects them all.
            return s_refStructure;
        }

        public override IPropertiesViewImpactor GetEditionImpactor()
        {
            // A fresh SpaceViewEditionImpactor is created on each call, so no impactor state is
            // shared between callers.
            return new SpaceViewEditionImpactor();
        }
    }
}
