/*
 * Calls a named method on a target once, after a delay, passing a dictionary of parameters;
 * Duration 0 makes the scheduler issue only a final call.
 */
using System;
using System.Collections.Generic;

namespace SellaNex.Animations.Tasks
{
    public class IFWInvokeServiceTask: IFWScheduledTask
    {
        public object Target { get; protected set; }
        public String ServiceName { get; protected set; }

        public Dictionary<string, object> Parameters { get; protected set; }


        public IFWInvokeServiceTask(long nDelay, object objTarget,String strServiceName, Dictionary<string, object> mapParameters)
        {
            // The delay is used as given, in scheduler time units.
            this.Delay = nDelay;
            this.Duration = 0;
            this.Target = objTarget;
            this.ServiceName = strServiceName;

            this.Parameters = mapParameters;


        }

        protected override void InternalExecute(IIFWTasksSchedulerService refScheduler, long nTheoricalnvokationTime, long nRealInvokationTime, bool bFinalCall)
        {
            try
            {
                if (bFinalCall)
                {
                    // Looks up the public method by name on the target's runtime type. Any failure
                    // in this block is rethrown as a new Exception that carries only the message,
                    // and the scheduler's OnRendering swallows exceptions from Execute.
                    var info = this.Target.GetType().GetMethod(ServiceName);
                    var minfo = SellaNex.SystemCore.IFWReflection.GetMethodInfo(info);
                    minfo.Invoke(this.Target, Parameters);
                }
            }
            catch (Exception exception)
            {
                throw new Exception("Cannot invoke method. Exception :"+exception.Message);
            }

        }

    }
}
