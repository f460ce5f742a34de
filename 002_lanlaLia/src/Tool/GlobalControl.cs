using lanlaLia.Interface;
using System.Diagnostics;
using lanlaLia.ViewModel;
using System;

namespace lanlaLia.Tool
{
    /// <summary>
    /// Holds app-wide shared instances, each created lazily on first use.
    /// </summary>
    public class GlobalControl
    {
        #region Singleton
        static Lazy<MainVM> _mainViewModel =
             new Lazy<MainVM>(() => new MainVM());

        /// <summary>
        /// MainVM only store data is seldom write.
        /// </summary>
        public static MainVM MainViewModel { get { return _mainViewModel.Value; } }

        static Lazy<OmscCtrl> _omscController =
           new Lazy<OmscCtrl>(() => new OmscCtrl());

        /// <summary>
        /// Omsc Use Controller only store data and get data between OMSC and MainVM
        /// </summary>
        public static OmscCtrl OmscCtrl { get { return _omscController.Value; } }
        #endregion

        /// <summary>
        /// Uses OMSC ApproveCommandAndSend, OMSC Need show this Command MsgBox to user, Send current method name to OMSC.
        /// For example:_globalControl.MainViewModel.OmscCtrl.ApproveCommandAndSend(GlobalControl.GetMethodName());
        /// </summary>
        /// <param name="stackFrameIdx">最近的 Caller Method 距離 GetMethod 次數。Example Stack Trace : MethodA -> MethodB -> GetMethodName. MethodB Caller MethodA. MethodB 距離 GetMethodName 一次。
        /// return MethodB Name.
        /// </param>
        public static string GetMethodName(int stackFrameIdx = 1)
        {
            StackTrace st = new StackTrace();
            // Frame 0 is this method and frame 1 its caller, so the default of 1 names the
            // caller. Returns empty when the stack is too shallow.
            if (st.FrameCount <= stackFrameIdx) return string.Empty;
            StackFrame sf = st.GetFrame(stackFrameIdx);
            string name = sf.GetMethod().Name;
            return name;
        }
    }
}
