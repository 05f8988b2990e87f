/*
 * Wraps an attachment model as a bindable list entry with an inclusion flag and a readable
 * description. The constructor builds the description by testing the attachment against four
 * trigger model types in turn; only a matching type adds its action count to the text, and any
 * other attachment keeps an empty description. Each property setter raises a change notification
 * only when the new value differs from the stored one.
 */
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Triggers;
using System;
using System.Linq;

namespace SellaNex.Composer.Common.Dialogs
{
    public class MashupAliasAttachmentDefinition : IFWViewModel
    {
        protected string m_refDescription = "";
        protected bool m_refIsIncluded;
        protected AttachmentModel m_refAttachment;

        public bool IsIncluded
        {
            get { return m_refIsIncluded; }
            set
            {
                bool oldValue = m_refIsIncluded;
                if (oldValue != value)
                {
                    m_refIsIncluded = value;
                    NotifyPropertyChanged("IsIncluded");
                }
            }
        }

        public string Description
        {
            get { return m_refDescription; }
            set
            {
                string oldValue = m_refDescription;
                if (oldValue != value)
                {
                    m_refDescription = value;
                    NotifyPropertyChanged("Description");
                }
            }
        }

        public AttachmentModel Attachment
        {
            get { return m_refAttachment; }
            set
            {
                AttachmentModel oldValue = m_refAttachment;
                if (oldValue != value)
                {
                    m_refAttachment = value;
                    NotifyPropertyChanged("Attachment");
                }
            }
        }

        /// <summary>
        /// Null or unmatched attachments fall through every branch, so Description stays empty; a
        /// null attachment also leaves Attachment null without raising a notification, because the
        /// setter sees no change.
        /// </summary>
        public MashupAliasAttachmentDefinition(AttachmentModel refAttachment)
        {
            // Both values equal the field defaults, so these assignments raise no notification.
            IsIncluded = false;
            Description = "";

            // Every trigger branch reads the action count from the attachment cast as
            // its own trigger model type.
            if (refAttachment is EventTriggerModel)
            {
                // For an event trigger named Click with two actions this yields 'Click' event / 2
                // actions.
                Description = "\'" + (refAttachment as EventTriggerModel).EventName + "\' event / " + (refAttachment as EventTriggerModel).Actions.Count() + " actions.";
            }
            else if (refAttachment is TimerTriggerModel)
            {
                Description = "Timer with " + (refAttachment as TimerTriggerModel).Actions.Count() + " actions.";
            }
            else if (refAttachment is InactivityTriggerModel)
            {
                Description = "Inactivity timer with " + (refAttachment as InactivityTriggerModel).Actions.Count() + " actions.";
            }
            else if (refAttachment is UserActivityTriggerModel)
            {
                Description = "User Activity timer with " + (refAttachment as UserActivityTriggerModel).Actions.Count() + " actions.";
            }

            // The attachment is stored after the description is built, so a listener on Attachment
            // already sees the final Description.
            Attachment = refAttachment;
        }
    }
}
