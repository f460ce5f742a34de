/*
 * Carries out gateway commands arriving from the cloud side and decides when the periodic GM0
 * message is due. ExecuteC2GCommand applies a rename or unpair to the user settings and returns
 * the response item to send back, sometimes with an action to run after sending.
 * G2CGM0IntervalTime takes the time since the last send and says whether a send is due now.
 */
using Mivatix.Utility.Model;
using Mivatix.Utility.Model.Azure.IoTMessages;
using Mivatix.Utility.Model.RelayItem;
using OMSGateway.Model.Azure;
using OMSGateway.Model.Session;
using OMSGateway.View.ViewModel;
using System;
using Serilog;
using System.Threading.Tasks;

namespace OMSGateway.Model
{
    internal static class TaskHelper
    {
        /// <summary>
        /// Returns null for any command other than GW01_Rename and GW99_Unpair, so callers must
        /// handle a null result.
        /// </summary>
        internal static SessionG2CRelayItem ExecuteC2GCommand(UserSettingsVM usVM, AzureClientHelper ach, TaskManager taskManager, C2GCommandItem c2gItem, string gwGuid)
        {
            switch (c2gItem.GWCommand)
            {
                case C2GCommand.GW01_Rename:
                    {
                        usVM.GatewayName = c2gItem.GWCommandArg;
                        IoTMsgResponse_T2_GW99 tg = IoTMsgResponse_T2_GW99.CreateBasicGW01(gwGuid, c2gItem.GWCommandArg);
                        return SessionG2CRelayItem.Factor(tg, null, null);
                    }
                case C2GCommand.GW99_Unpair:
                    {
                        Action toExc = null;
                        // Argument "1" clears the stored settings via ClearDpsCI and cancels the
                        // connection by two routes. The after-send action queues a cancel, and a
                        // fallback task cancels after AzureUnpairCancelFallbackSecond (10 s) if
                        // the connection is still up. Any other argument only builds the GW99
                        // response.
                        if (c2gItem.GWCommandArg == "1")
                        {
                            usVM.ClearDpsCI();
                            toExc = () => { taskManager.AddTask("UnpairCancelConnection", tasklogger => { tasklogger.Information("GW99 response sent, cancel connection"); ach.CancelConnection(); return Task.CompletedTask; }); };
                            taskManager.AddTask("UnpairCancelConnectionFallback",
                                async tasklogger =>
                                {
                                    await Task.Delay(TimeSpan.FromSeconds(GlobalVariable.AzureUnpairCancelFallbackSecond));
                                    // If the connection is already gone, for example because the
                                    // after-send cancel ran, the fallback does nothing.
                                    if (!ach.AzureConnecting) { return; }
                                    tasklogger.Information("GW99 response not sent in time, cancel connection");
                                    ach.CancelConnection();
                                });
                        }
                        IoTMsgResponse_T2_GW99 tg = IoTMsgResponse_T2_GW99.CreateBasicGW99(gwGuid, c2gItem.GWCommandArg);
                        return SessionG2CRelayItem.Factor(tg, null, toExc);
                    }
            }
            return null;
        }

        internal static bool G2CGM0IntervalTime(TimeSpan elapsed, SessionManagers sms, UserSettingsVM usVM)
        {
            // A pending immediate request wins once. Clearing the flag makes the next call fall
            // back to the timed rule.
            if (sms.IsSendGM0Immediately) { sms.IsSendGM0Immediately = false; return true; }
            // Otherwise both conditions must hold: more than 5 s since LastTimeOfC2L_GC_Command,
            // and elapsed above UpdateInterval minutes. For example, UpdateInterval 2 needs more
            // than 120 s since the last send.
            return  DateTime.Now > sms.LastTimeOfC2L_GC_Command.AddSeconds(5)
                  && elapsed > TimeSpan.FromSeconds(usVM.UpdateInterval * 60);
        }
    }
}
