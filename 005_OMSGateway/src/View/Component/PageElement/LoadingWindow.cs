using System;
using System.Windows.Threading;
using OMSGateway.View.Component.Element;

namespace OMSGateway.View.Component.PageElement
{
    /// <summary>
    /// Loading window that also closes by itself once the timeout has passed since it was shown.
    /// </summary>
    public class LoadingWindow : CusLoadingWindow
    {
        private readonly DispatcherTimer _closeTimer;

        public LoadingWindow(int timeoutMs)
        {
            _closeTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(timeoutMs) };
            _closeTimer.Tick += (_, _) => CloseDialog();
            Loaded += (_, _) => _closeTimer.Start();
            Closed += (_, _) => _closeTimer.Stop();
        }
    }
}
