/*
 * Code-behind for the advertising broadcast page. It takes its view model from the global main
 * view model, reloads it when the template is applied, and on each visible state refreshes the
 * selection list and checks device connections. OnApplyTemplate and the first visibility change
 * can arrive in either order, so two flags record which came first, and the refresh and device
 * check run in whichever handler finds the view ready. A preview text is rebuilt as a looping
 * marquee whenever its size or visibility changes. The parent window owns the file, history and
 * loading dialogs.
 */
using lanlaLia.Model;
using lanlaLia.Tool;
using lanlaLia.View.Component;
using lanlaLia.ViewModel;
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace lanlaLia.View
{
    /// <summary>
    /// AdvBroadcastView.xaml 的互動邏輯
    /// </summary>
    public partial class AdvBroadcastView
    {
        /// <summary>
        /// Set in OnApplyTemplate; until then visibility changes only do flag bookkeeping and
        /// return early.
        /// </summary>
        private Window _parentWnd; // 父視窗
        /// <summary>
        /// Set when OnApplyTemplate runs before any visibility change; after that, visibility
        /// changes never mark themselves as first.
        /// </summary>
        private bool _isApplyTemplateFirst = false;
        /// <summary>
        /// Set when a visibility change arrives before the template is applied, telling
        /// OnApplyTemplate to do the refresh that the early visibility handler skipped.
        /// </summary>
        private bool _isVisibleChangedFirst = false;
        private AdvBroadcastViewDataContextVM _vm; // ViewModel

        #region - Constructors -

        /// <summary> 建構 </summary>
        public AdvBroadcastView()
        {
            // Read from the global main view model rather than DataContext, so it is assigned
            // before InitializeComponent runs.
            this._vm = GlobalControl.MainViewModel.AdvBroadcastViewDataContext;
            this.InitializeComponent();
        }

        #endregion

        #region - Event -

        /// <summary>
        /// when the Template property changes, this method is called,
        /// which replaces the visual tree of the control  頁面初始化(只會在點擊按鈕時第一次執行)
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _parentWnd = Window.GetWindow(this);
            // Reload runs on every template application, whichever event came first.
            _vm.Reload();

            if (false == _isVisibleChangedFirst)
            {
                _isApplyTemplateFirst = true;
            }
            else
            {
                // On the visibility-first path the handler returned early because _parentWnd was
                // still null, so the refresh and device check run here, but only while the view
                // model reports IsVisible.
                if (_vm.IsVisible)
                {
                    _vm.ReloadSelectCollection(true);
                    CheckAllDeviceConnect();
                }
            }
        }
        /// <summary> 可見改變事件 </summary>
        private void On_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (false == _isApplyTemplateFirst)
            {
                _isVisibleChangedFirst = true;
            }
            // Stops on a hidden transition, before the owner window is known, or without a view
            // model.
            if (null == _vm || false == this.IsVisible || null == _parentWnd)
            {
                return;
            }
            _vm.ReloadSelectCollection(true);
            CheckAllDeviceConnect();
        }

        /// <summary>
        /// Container size, text size and text visibility changes all rebuild the marquee, because
        /// its distances come from both current widths.
        /// </summary>
        private void On_BD_PreviewText_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            AnimatePreviewMarqueeText();
        }
        private void On_TXT_PreviewMarqueeText_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            AnimatePreviewMarqueeText();
        }
        private void On_TXT_PreviewMarqueeText_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            AnimatePreviewMarqueeText();
        }
        private void On_Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // Opens the link's absolute URI with Process.Start and marks the event handled so the
            // hyperlink does not also navigate itself.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }
        private void On_BTN_SelectImage_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = "Image files (*.jpg, *.jpeg, *.bmp, *.png) | *.jpg; *.jpeg; *.bmp; *.png";
            // The path is copied only when the dialog returns true; cancelling keeps the previous
            // text.
            if (dlg.ShowDialog(_parentWnd) == true)
            {
                TXTBOX_ImageFile.Text = dlg.FileName;
            }
        }
        private void On_BTN_History_Click(object sender, RoutedEventArgs e)
        {
            AdvBroadcastHisotryDialog dlg = new AdvBroadcastHisotryDialog();
            dlg.Owner = _parentWnd;
            dlg.ShowDialog();
        }

        #endregion

        #region - Private Methods -

        /// <summary> 檢查所有裝置連線 </summary>
        private void CheckAllDeviceConnect()
        {
            // Queued on the dispatcher, so it runs after the calling visibility or template
            // handler has returned.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                LoadingWindow dlg = new LoadingWindow(30000);
                dlg.Owner = _parentWnd;

                // 有連線中裝置時，顯示載入對話框
                List<System.Threading.Tasks.Task> taskChecks = _vm.CheckAllDeviceConnect();
                // The loading dialog appears only when connection tasks were returned; with an
                // empty list the portrait-mode check is skipped and sorting follows at once.
                if (taskChecks.Count > 0)
                {
                    // After all connection tasks end, waits 100 ms, starts the portrait-mode
                    // checks, and closes the dialog when those end, or at once if there are none.
                    System.Threading.Tasks.Task.Factory.ContinueWhenAll(taskChecks.ToArray(), x =>
                    {
                        System.Threading.SpinWait.SpinUntil(() => false, 100); // 暫停等待
                        List<System.Threading.Tasks.Task> taskChecks1 = _vm.CheckAllDevicePortraitMode();
                        if (taskChecks1.Count > 0)
                        {
                            System.Threading.Tasks.Task.Factory.ContinueWhenAll(taskChecks1.ToArray(), y =>
                            {
                                dlg.CloseDialog();
                            });
                        }
                        else
                        {
                            dlg.CloseDialog();
                        }
                    });
                    // ShowDialog blocks this callback until the dialog closes, so the sort below
                    // runs after it.
                    dlg.ShowDialog();
                }
                _vm.SortSelectDeviceColle(); // 排列裝置集合
            }));
        }
        private void AnimatePreviewMarqueeText()
        {
            // Animates only a measured, visible text; otherwise the transform is cleared so the
            // text sits at its normal position.
            if (null != TXT_PreviewMarqueeText && TXT_PreviewMarqueeText.ActualWidth > 0 && TXT_PreviewMarqueeText.IsVisible)
            {
                double txtWidth = TXT_PreviewMarqueeText.ActualWidth;
                double containerWidth = BD_PreviewText.ActualWidth;
                // A fresh transform each call replaces the previous one, so an older animation no
                // longer moves the text.
                var translate = new TranslateTransform();
                TXT_PreviewMarqueeText.RenderTransform = translate;
                var anim = new System.Windows.Media.Animation.DoubleAnimationUsingKeyFrames();
                var kf0 = new System.Windows.Media.Animation.EasingDoubleKeyFrame { KeyTime = System.Windows.Media.Animation.KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0)), Value = 0 };
                // The text slides left by its own width, kf2 at the same time jumps it to the
                // container's right edge, then it slides back to 0, both legs at 20 units per
                // second. Text 200 wide in a 300-wide container: 0 to -200 over 10 s, jump to 300,
                // back to 0 at 25 s, repeated forever.
                var kf1 = new System.Windows.Media.Animation.EasingDoubleKeyFrame { KeyTime = System.Windows.Media.Animation.KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.05 * txtWidth)), Value = -txtWidth };
                var kf2 = new System.Windows.Media.Animation.EasingDoubleKeyFrame { KeyTime = System.Windows.Media.Animation.KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.05 * txtWidth)), Value = containerWidth };
                var kf3 = new System.Windows.Media.Animation.EasingDoubleKeyFrame { KeyTime = System.Windows.Media.Animation.KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.05 * txtWidth + 0.05 * containerWidth)), Value = 0 };
                anim.RepeatBehavior = System.Windows.Media.Animation.RepeatBehavior.Forever;
                anim.KeyFrames.Add(kf0);
                anim.KeyFrames.Add(kf1);
                anim.KeyFrames.Add(kf2);
                anim.KeyFrames.Add(kf3);
                translate.BeginAnimation(TranslateTransform.XProperty, anim);
            }
            else
            {
                TXT_PreviewMarqueeText.RenderTransform = null;
            }
        }
        #endregion
    }
}
