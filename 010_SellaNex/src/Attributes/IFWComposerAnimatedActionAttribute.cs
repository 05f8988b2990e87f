using System;

namespace SellaNex.Attributes
{
    /// <summary>
    /// Marks a method as an animated action. That is that when invoking this action, the user should be able to see the result as an animation
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class IFWComposerAnimatedActionAttribute : Attribute
    {
        #region Implementation of Attribute

        /// <summary>
        /// Null rather than an empty array, so a reader can tell that no impacted properties were
        /// listed.
        /// </summary>
        public IFWComposerAnimatedActionAttribute()
        {
			// For retrocompatibility
            ImpactedProperties = null;
        }

        #endregion

        /// <summary>
        /// Properties impacted by the animation. These properties are such as when they change, the animation stops. For instance Position of an IEntity.
        /// </summary>
        public string[] ImpactedProperties { get; set; }
    }
}
