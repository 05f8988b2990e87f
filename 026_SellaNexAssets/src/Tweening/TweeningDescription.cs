using SellaNex.Assets.Common;
using System;

namespace SellaNex.Assets.Tweening
{
    /// <summary>
    /// Represents a description for an animation on a library item property value.
    /// </summary>
    public class TweeningDescription
    {
        #region Properties

        /// <summary>
        /// Gets the target library item.
        /// </summary>
        public IFWAbstractLibraryItem Target { get; protected set; }

        /// <summary>
        /// Gets the target property name.
        /// </summary>
        public string PropertyName { get; protected set; }

        /// <summary>
        /// Gets the animation start double value.
        /// </summary>
        public double StartValue { get; protected set; }

        /// <summary>
        /// Gets the animation end double value.
        /// </summary>
        public double EndValue { get; protected set; }

        /// <summary>
        /// Gets the animation start time.
        /// </summary>
        public DateTime StartTime { get; protected set; }

        /// <summary>
        /// Gets the animation end time.
        /// </summary>
        public DateTime EndTime { get; protected set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the TweeningDescription class.
        /// </summary>
        public TweeningDescription(IFWAbstractLibraryItem refSource, string strPropertyName, double dTargetValue, TimeSpan timDuration)
        {
            Target = refSource;
            PropertyName = strPropertyName;
            // The clock starts at construction, so a description created before it is used loses
            // that time from its animation.
            StartTime = DateTime.Now;
            EndTime = StartTime + timDuration;
            object value;
            // The current value is read now and becomes the start point. The cast below throws if
            // the property is not a boxed double.
            Target.GetProperty(strPropertyName, out value);
            StartValue = (double)value;
            EndValue = dTargetValue;
        }
        #endregion
    }
}
