/*
 * Shows modal WPF dialogs over a view model's window and turns its foreground layer on while they
 * are open. ShowDialog is the base that the message, input and error dialogs go through.
 * ShowLoadingDialog runs a chain of async steps on the UI thread behind a modal loading window and
 * reports whether all of them passed. LoadingDialogStep and LoadingDialogSingleResult describe one
 * step and the result it hands to the next.
 */
using OMSGateway.View.Component.Element;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Serilog;
using Mivatix.Utility.Model.Utility;

namespace OMSGateway.Model.Utility
{
    internal class DialogHelper
    {
        /// <summary>
        /// Returns the dialog's result (true, false or null). The foreground layer is shown before
        /// the modal call blocks and hidden after it returns.
        /// </summary>
        internal static bool? ShowDialog(IVMOfDialogHelper vmdh, object content, string msgTitle = null, Func<CustomDialogVM, bool> onConfirmCheck = null, double? maxHeight = null)
        {
            CustomDialog ccp = new CustomDialog(onConfirmCheck)
            {
                Owner = vmdh.View,
                CusTitle = msgTitle,
                Content = content,
            };

            if (maxHeight != null)
            {
                ccp.MaxHeight = maxHeight.Value;
            }

            vmdh.SetFGVisible(true);
            bool? res = ccp.ShowDialog();
            vmdh.SetFGVisible(false);
            return res;
        }

        internal static void ShowMessageDialog(IVMOfDialogHelper vmdh, string msgTitle, string description)
        {
            TextBlock msg = new TextBlock()
            {
                Text = description,
                TextWrapping = TextWrapping.Wrap,
                Width = 280d
            };
            ShowDialog(vmdh, msg, msgTitle);
        }

        internal static void ShowInputDialog(IVMOfDialogHelper vmdh, string msgTitle, string initInput, Func<CustomDialogVM, string, bool> onConfirmCheck)
        {
            TextBox input1 = new TextBox { Width = 250d, Text = initInput };
            // The closure reads input1.Text when the check runs, so it sees what the user typed,
            // not initInput.
            ShowDialog(vmdh, input1, msgTitle, (vm) =>
            {
                return onConfirmCheck(vm, input1.Text);
            });
        }

        internal static void ShowOneError(IVMOfDialogHelper vm, LangRescTag eDescription2)
        {
            string msgTitle = LangRescHelper.Get(LangRescTag.lang_Msg_title);
            // The description is the tag's text, a space, then the retry suffix text.
            string description = LangRescTagSuffix.lang_msg_1_end_with_retry.CusConcatBy(eDescription2);
            ShowMessageDialog(vm, msgTitle, description);
        }

        internal static bool ShowLoadingDialog<T>(ILogger logger, IVMOfDialogHelper vm, T input, params LoadingDialogStep<T>[] steps)
        {
            CusLoadingWindow ld = new CusLoadingWindow
            {
                Owner = vm.View
            };

            bool res = true;

            // FromCurrentSynchronizationContext needs a current context, so this must be called on
            // the UI thread, and the steps run there between awaits. ld.ShowDialog below pumps
            // messages, letting this work run while the window is open.
            Task.Factory.StartNew(async () =>
            {

                DispatcherTimer timer = null;
                try
                {
                    //wait for view open
                    await Task.Delay(500);

                    LoadingDialogSingleResult stepResult = null;
                    foreach (LoadingDialogStep<T> step in steps)
                    {
                        try
                        {
                            // Each step gets the previous step's result (null for the first step),
                            // the loading window's VM and the shared input.
                            stepResult = await step.ExecFunc(stepResult, ld.VM, input);

                            // For example, steps returning CanNext true then false stop after the
                            // second and give false; a third step never runs.
                            res &= stepResult.CanNext;
                            if (!stepResult.CanNext)
                            {
                                break;
                            }
                        }
                        catch (Exception ex)
                        {
                            // An exception also ends the chain with false, after the failing
                            // step's ErrorAction updates the window.
                            res = false;
                            SeriLogHelper.StaticLogError(logger, nameof(ShowLoadingDialog), ex);
                            step.ErrorAction(ld.VM);
                            break;
                        }
                    }
                }
                finally
                {
                    timer?.Stop();

                    // The window stays up half a second so the last state can be seen. Closing it
                    // then lets ld.ShowDialog return.
                    await Task.Delay(500);

                    vm.SetFGVisible(false);
                    ld?.CloseDialog();
                }
            }, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());

            vm.SetFGVisible(true);
            ld.ShowDialog();

            // Read only after the window closes in the finally block, so it holds the final
            // outcome. With no steps it stays true.
            return res;
        }
    }

    /// <summary>
    /// One step of ShowLoadingDialog: the async work to run and the action run on the loading
    /// window if that work throws.
    /// </summary>
    internal class LoadingDialogStep<T>
    {
        internal Func<LoadingDialogSingleResult, IVMOfDialogHelper, T, Task<LoadingDialogSingleResult>> ExecFunc { get; }
        internal Action<IVMOfDialogHelper> ErrorAction { get; }
        internal int TimeoutMS { get; set; }

        internal LoadingDialogStep(Func<LoadingDialogSingleResult, IVMOfDialogHelper, T, Task<LoadingDialogSingleResult>> execFunc, Action<IVMOfDialogHelper> failedAction, int timeoutMS)
        {
            ExecFunc = execFunc;
            ErrorAction = failedAction;
            TimeoutMS = timeoutMS;
        }
    }

    /// <summary>
    /// CanNext false stops the chain, and Data can carry a value to the next step.
    /// </summary>
    internal class LoadingDialogSingleResult
    {
        internal bool CanNext { get; set; }

        internal object Data { get; set; }

        internal LoadingDialogSingleResult(bool canNext, object data = null)
        {
            CanNext = canNext;
            Data = data;
        }
    }
}
