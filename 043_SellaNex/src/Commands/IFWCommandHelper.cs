/*
 * Extension method that runs any ICommand only after its CanExecute check passes. A null command
 * is ignored; routed commands are checked and run against an input element, and other commands get
 * only the argument.
 */
using System.Windows;
using System.Windows.Input;

namespace SellaNex.Commands
{
    public static class IFWCommandHelper
    {
        public static void RaiseCommand(this ICommand refCommand, object objArgs, IInputElement eltTriggering, IInputElement eltTarget)
        {
            if (refCommand != null)
            {
                if (refCommand is RoutedCommand)
                {
                    //If target is null, we use the triggering element
                    IInputElement iie = eltTarget;
                    RoutedCommand routedCmd = (RoutedCommand)refCommand;
                    // A null target falls back to the triggering element, so the routed command
                    // starts from the element that fired it.
                    if (eltTarget == null) iie = eltTriggering;

                    if (routedCmd.CanExecute(objArgs, iie))
                        routedCmd.Execute(objArgs, iie);
                }
                else
                {
                    if (refCommand.CanExecute(objArgs))
                        refCommand.Execute(objArgs);
                }
            }
        }
    }
}
