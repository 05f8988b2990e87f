/*
 * Turns touches inside the attached element into visual feedback drawn on that element's adorner
 * layer. Each touched element carries its own list of feedback behaviors in the FeedbackBehaviors
 * attached property. When an element captures a touch, each behavior in its list is asked for an
 * adorner, and the element is recorded as giving feedback. Move and lost-capture events are passed
 * on only for recorded elements, and an element's record is dropped when it holds no captured
 * touches. All three handlers do nothing until the adorner layer has been resolved, which happens
 * on attach or on the first Loaded event.
 */
using SellaNex.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace SellaNex.Behaviors
{
    public class IFWFeedbackManagerBehavior : Behavior<FrameworkElement>
    {
        /// <summary>
        /// The element this behavior is attached to, set in OnAttached; handlers are registered on
        /// it and its adorner layer is the one used.
        /// </summary>
        private FrameworkElement m_eltAttachedElement;
        /// <summary>
        /// Stays null until the element is loaded, and every touch handler checks it first, so
        /// touches before load give no feedback.
        /// </summary>
        private AdornerLayer m_refAdornerLayer;

        private Dictionary<FrameworkElement, IFWTraceAdorner> m_mapElementToTrace = new Dictionary<FrameworkElement, IFWTraceAdorner>();
        private Dictionary<FrameworkElement, IFWDragAdorner> m_mapElementToDrag = new Dictionary<FrameworkElement, IFWDragAdorner>();
        private Dictionary<int, Point> m_mapContactToPoint = new Dictionary<int, Point>();

        protected double m_dMinDragDisplacement;
        /// <summary>
        /// Keys are elements that got feedback when they captured a touch. The value is always
        /// true; only the key's presence is tested, to filter move and lost-capture events.
        /// </summary>
        private Dictionary<FrameworkElement, bool> m_dicFeedbackElements = new Dictionary<FrameworkElement, bool>();

        public FrameworkElement AttachedElement
        {
            get
            {
                return m_eltAttachedElement;
            }
        }

        /// <summary>
        /// Per-element list of feedback behaviors, null by default. Add and Remove change the
        /// stored list in place, so they raise no property-change notification.
        /// </summary>
        public static readonly DependencyProperty FeedbackBehaviorsProperty = DependencyProperty.RegisterAttached(
           "FeedbackBehaviors",
           typeof(List<IFWFeedbackBehavior>),
           typeof(IFWFeedbackManagerBehavior),
           new FrameworkPropertyMetadata(null)
           );


        public static List<IFWFeedbackBehavior> GetFeedbackBehaviors(DependencyObject d)
        {
            return (List<IFWFeedbackBehavior>)d.GetValue(FeedbackBehaviorsProperty);
        }

        public static void SetFeedbackBehaviors(DependencyObject d, List<IFWFeedbackBehavior> value)
        {
            d.SetValue(FeedbackBehaviorsProperty, value);
        }

        /// <summary>
        /// The first call on an element creates the list and stores it on the element. Adding the
        /// same behavior twice gives two entries, and both get handled on each event.
        /// </summary>
        public static void AddFeedbackBehavior(DependencyObject d, IFWFeedbackBehavior feedback)
        {
            var list = GetFeedbackBehaviors(d);

            if (list == null)
            {
                list = new List<IFWFeedbackBehavior>();
                SetFeedbackBehaviors(d, list);
            }

            list.Add(feedback);
        }

        /// <summary>
        /// Does nothing when the element has no list or when the behavior is not in it.
        /// </summary>
        public static void RemoveFeedbackBehavior(DependencyObject d, IFWFeedbackBehavior feedback)
        {
            var list = GetFeedbackBehaviors(d);

            if (list != null)
                list.Remove(feedback);
        }

        /// <summary>
        /// Passing true for handledEventsToo means touch events that child controls have already
        /// marked as handled still reach the manager.
        /// </summary>
        protected override void OnAttached()
        {
            m_eltAttachedElement = AssociatedObject;
            m_eltAttachedElement.AddHandler(FrameworkElement.GotTouchCaptureEvent, (EventHandler<TouchEventArgs>)OnSomeoneGotContactCapture, true);
            m_eltAttachedElement.AddHandler(FrameworkElement.LostTouchCaptureEvent, (EventHandler<TouchEventArgs>)OnSomeoneLostContactCapture, true);
            m_eltAttachedElement.AddHandler(FrameworkElement.TouchMoveEvent, (EventHandler<TouchEventArgs>)OnSomeoneContactChanged, true);
            

            // AdornerLayer.GetAdornerLayer needs the element to be in a visual tree, so the lookup
            // waits for Loaded if the element is not yet loaded.
            if (m_eltAttachedElement.IsLoaded)
            {
                m_refAdornerLayer = AdornerLayer.GetAdornerLayer(m_eltAttachedElement);
            }
            else
            {
                m_eltAttachedElement.Loaded += OnAttachedElementLoaded;
            }
        }

        private void OnAttachedElementLoaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribes first, so the lookup runs only once even if the element is loaded again
            // later.
            m_eltAttachedElement.Loaded -= OnAttachedElementLoaded;
            m_refAdornerLayer = AdornerLayer.GetAdornerLayer(m_eltAttachedElement);
        }

        private void OnSomeoneGotContactCapture(object sender, TouchEventArgs e)
        {
            if (m_refAdornerLayer != null)
            {
                FrameworkElement refSender = e.OriginalSource as FrameworkElement;

                if (refSender != null)
                {
                    List<IFWFeedbackBehavior> refFeedbacks = GetFeedbackBehaviors(refSender);
                    // The count already includes the touch that was just captured, so 1 means this
                    // is the first finger on the element.
                    int iNbTouchesCaptured = refSender.TouchesCaptured.Count();

                    if (refFeedbacks != null)
                    {
                        Adorner refAdorner = null;

                        foreach (IFWFeedbackBehavior refFeedbackBehavior in refFeedbacks)
                        {
                            // When a new gesture starts, behaviors that keep their adorners after
                            // contact ends have the old ones removed here. For example, a finger
                            // is lifted and its adorner stays; the next single touch clears it
                            // before a new one is added.
                            if (!refFeedbackBehavior.ClearOnLostContact && iNbTouchesCaptured == 1)
                                RemoveAdornersForFeedbackBehavior(refFeedbackBehavior);

                            // Limits feedback by the number of touches. With MaxContactFeedback
                            // set to 2, the first two fingers get adorners and a third does not.
                            if (iNbTouchesCaptured <= refFeedbackBehavior.MaxContactFeedback)
                            {
                                // InitializeAdorner may return null, and then nothing is added to
                                // the layer.
                                refAdorner = refFeedbackBehavior.InitializeAdorner(this, e);

                                if (refAdorner != null)
                                    m_refAdornerLayer.Add(refAdorner);
                            }
                        }

                        // The element is recorded whenever it has at least one behavior, even if
                        // no adorner was created.
                        if (refFeedbacks.Count > 0)
                        {
                            // The force-capture command is turned off while feedback is active. It
                            // is turned back on in OnSomeoneLostContactCapture once the last touch
                            // is released.
                            if (refSender is IIFWForceCaptureContact)
                                ((IIFWForceCaptureContact)refSender).AllowRaiseForceCaptureContactCommand = false;

                            m_dicFeedbackElements[refSender] = true;
                        }
                    }
                }
            }
        }

        private void OnSomeoneContactChanged(object sender, TouchEventArgs e)
        {
            if(m_refAdornerLayer != null)
            {
                var sourceElement = e.OriginalSource as FrameworkElement;

                // Touches on elements that got no feedback at capture time are ignored.
                if (sourceElement != null && m_dicFeedbackElements.ContainsKey(sourceElement))
                {
                    var feedbackBehaviors = GetFeedbackBehaviors(sourceElement);
                    if(feedbackBehaviors != null)
                    {
                        foreach(var item in feedbackBehaviors)
                        {
                            item.OnContactChanged(this, e);
                        }
                    }
                }
            }
        }

        private void OnSomeoneLostContactCapture(object sender, TouchEventArgs e)
        {
            if (m_refAdornerLayer != null)
            {
                FrameworkElement refSender = e.OriginalSource as FrameworkElement;

                if (refSender != null && m_dicFeedbackElements.ContainsKey(refSender))
                {
                    List<IFWFeedbackBehavior> refFeedbacks = GetFeedbackBehaviors(refSender);

                    if (refFeedbacks != null)
                    {
                        foreach (IFWFeedbackBehavior refFeedbackBehavior in refFeedbacks)
                        {
                            // Behaviors with ClearOnLostContact remove the lifted finger's adorner
                            // at once, and empty their adorner collection once the element has no
                            // touches left.
                            if (refFeedbackBehavior.ClearOnLostContact)
                            {
                                RemoveAdornersForContact(refFeedbackBehavior, e.TouchDevice.Id);

                                if (refSender.TouchesCaptured.Count() == 0)
                                    refFeedbackBehavior.ClearFeedbackAdorners();
                            }

                            // OnLostContact is called for every behavior, whatever its
                            // ClearOnLostContact setting.
                            refFeedbackBehavior.OnLostContact(this, e);
                        }

                        // The element stays recorded until its last touch is gone. With two
                        // fingers down, lifting one keeps move events flowing to its behaviors.
                        if (refSender.TouchesCaptured.Count() == 0)
                        {
                            if (refSender is IIFWForceCaptureContact)
                                ((IIFWForceCaptureContact)refSender).AllowRaiseForceCaptureContactCommand = true;
                            m_dicFeedbackElements.Remove(refSender);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes every adorner of every behavior on elt from the layer and empties each
        /// behavior's collection; whether elt is recorded as giving feedback does not change.
        /// </summary>
        public void ClearAllFeedback(FrameworkElement elt)
        {
            List<IFWFeedbackBehavior> refFeedbacks = GetFeedbackBehaviors(elt);

            if (refFeedbacks != null)
            {                
                foreach (IFWFeedbackBehavior refFeedbackBehavior in refFeedbacks)
                {
                    RemoveAdornersForFeedbackBehavior(refFeedbackBehavior);
                }
            }
        }

        /// <summary>
        /// Takes each adorner off the layer first and then empties the behavior's collection, so no
        /// adorner stays in the layer after its entry has been dropped.
        /// </summary>
        internal void RemoveAdornersForFeedbackBehavior(IFWFeedbackBehavior refFeedbackBehavior)
        {
            if (refFeedbackBehavior != null && refFeedbackBehavior.FeedbackAdorners != null)
            {
                foreach (Adorner refAdorner in refFeedbackBehavior.FeedbackAdorners.Values)
                    m_refAdornerLayer.Remove(refAdorner);
                refFeedbackBehavior.ClearFeedbackAdorners();
            }
        }

        /// <summary>
        /// Removes only the adorner stored under this touch device id. Its entry stays in
        /// FeedbackAdorners until ClearFeedbackAdorners is called.
        /// </summary>
        internal void RemoveAdornersForContact(IFWFeedbackBehavior refFeedbackBehavior, int contactId)
        {
            IFWFeedbackAdorner refAdorner;
            if (refFeedbackBehavior != null && refFeedbackBehavior.FeedbackAdorners != null && refFeedbackBehavior.FeedbackAdorners.TryGetValue(contactId, out refAdorner))
                m_refAdornerLayer.Remove(refAdorner);
        }
    }
}
