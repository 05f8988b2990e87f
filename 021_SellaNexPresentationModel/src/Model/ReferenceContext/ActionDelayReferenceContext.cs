/*
 * Adds no behaviour to ActionArgumentReferenceContext; it only passes the action to the base
 * constructor, which resolves its trigger and owner.
 */
using SellaNex.Presentation.Model.Actions;

namespace SellaNex.Presentation.Model.Model.ReferenceContext
{
    public class ActionDelayReferenceContext : ActionArgumentReferenceContext 
    {
        #region Constructors

        public ActionDelayReferenceContext(ActionModel refAction)
            : base(refAction)
        {
        }
        
        #endregion
    }
}
