/*
 * Carries a typed feedback request together with the object that raised it, as a plain settable
 * pair of properties.
 */
using SellaNex.SystemCore;
using System.Windows;
using System.Windows.Controls;
using SellaNex.Events;
using SellaNex.Presentation.Model.Parameters;
using SellaNex.Presentation.Model.Model.Properties;
using SellaNex.Presentation.Model.Uris;
using SellaNex.Presentation.Model.Resources;
using SellaNex.Presentation.Model.Common;

namespace SellaNex.Composer.Common
{
    public class NamedValueFeedback
    {
        public NamedValueFeedbackTypes FeedbackType { get; set; }
        /// <summary>
        /// Typed as object, so any sender can be stored and receivers must cast it themselves.
        /// </summary>
        public object Requestor { get; set; }

        public NamedValueFeedback(NamedValueFeedbackTypes eType, object refRequestor)
        {
            FeedbackType = eType;
            Requestor = refRequestor;
        }
    }
}
