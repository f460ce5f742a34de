/*
 * Runs smart calibration work as serial queues: each of three lazily created queues owns one
 * background loop that dequeues SmartCalibrationTaskModel items, then starts and waits on their
 * tasks one at a time. Enqueue adds an item and signals an AutoResetEvent so the loop wakes when
 * it was idle. Callers can ask whether a device has an item waiting or one currently running.
 * Close cancels the loop, wakes it and drops anything still queued.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace lanlaLia.Tool
{
  /// <summary>
  /// 智能校正任務模組
  /// </summary>
  public class SmartCalibrationTaskModel
  {
    /// <summary>
    /// 智能校正任務模組的建構
    /// </summary>
    /// <param name="t">智能校正任務</param>
    /// <param name="deviceID">裝置ID</param>
    public SmartCalibrationTaskModel(Task t, string deviceID)
    {
      // The task should not be started yet, because the queue loop calls Start on it; a task
      // already started makes Start throw, which the loop logs before moving on.
      TaskAction = t;
      DeviceID = deviceID;
    }
    /// <summary>
    /// 智能校正任務
    /// </summary>
    public Task TaskAction { get; set; }
    /// <summary>
    /// 裝置ID
    /// </summary>
    public string DeviceID { get; set; }
  }

  /// <summary>
  /// 智能校正任務佇列控制
  /// </summary>
  public class SmartCalibrationTasker
  {
    #region Singleton
    /// <summary>
    /// Each kind gets its own instance and loop, so tasks of different kinds can run at the same
    /// time while tasks of one kind run in order.
    /// </summary>
    private static Lazy<SmartCalibrationTasker> _lazyActiveFocus = new Lazy<SmartCalibrationTasker>(() => new SmartCalibrationTasker("ActiveFocusTasker"), true);
    /// <summary>
    /// ActiveFocus任務佇列
    /// </summary>
    public static SmartCalibrationTasker ActiveFocusQueue
    {
      get { return _lazyActiveFocus.Value; }
    }
    private static Lazy<SmartCalibrationTasker> _lazyActiveColorUniformity = new Lazy<SmartCalibrationTasker>(() => new SmartCalibrationTasker("ActiveColorUniformityTasker"), true);
    /// <summary>
    /// ActiveColorUniformity任務佇列
    /// </summary>
    public static SmartCalibrationTasker ActiveColorUniformityQueue
    {
      get { return _lazyActiveColorUniformity.Value; }
    }
    private static Lazy<SmartCalibrationTasker> _lazyCameraAutoTune = new Lazy<SmartCalibrationTasker>(() => new SmartCalibrationTasker("CameraAutoTuneTasker"), true);
    /// <summary>
    /// CameraAutoTune任務佇列
    /// </summary>
    public static SmartCalibrationTasker CameraAutoTuneQueue
    {
      get { return _lazyCameraAutoTune.Value; }
    }
    #endregion

    private Task _mainTask = null;
    private CancellationTokenSource _mainTaskCancelTS = null;
    private string _mainTaskerName = "";
    /// <summary>
    /// Holds waiting items only; the item being run has already been dequeued and is tracked in
    /// _currentTaskModel.
    /// </summary>
    private ConcurrentQueue<SmartCalibrationTaskModel> _taskQueue = new ConcurrentQueue<SmartCalibrationTaskModel>();
    /// <summary>
    /// Starts unsignaled, so a new loop with an empty queue blocks until the first Enqueue.
    /// </summary>
    private AutoResetEvent _evStatus = new AutoResetEvent(false);
    private SmartCalibrationTaskModel _currentTaskModel = null;

    /// <summary>
    /// 智能校正任務佇列的建構
    /// </summary>
    /// <param name="taskerName">佇列名稱</param>
    public SmartCalibrationTasker(string taskerName)
    {
      _mainTaskerName = taskerName;
      // The constructor starts the worker loop right away, so every queue has a running loop as
      // soon as it is first accessed.
      Init();
    }

    /// <summary>
    /// 初始化
    /// </summary>
    public void Init()
    {
      _mainTaskCancelTS = new CancellationTokenSource();
      // The token passed to StartNew only affects scheduling; the loop itself stops by polling
      // IsCancellationRequested at the top of each pass.
      _mainTask = Task.Factory.StartNew(() => ProcessTaskQueue(), _mainTaskCancelTS.Token);
    }

    /// <summary>
    /// 關閉
    /// </summary>
    public void Close()
    {
      _mainTaskCancelTS?.Cancel();
      // Setting the event wakes a loop blocked in WaitOne so it can see the cancellation; without
      // it the loop would stay blocked until another Enqueue.
      _evStatus?.Set();
      // Queued items are discarded without being started; a task already running is not stopped by
      // Close, only no longer waited on.
      while (_taskQueue.Count != 0)
      {
        _taskQueue.TryDequeue(out SmartCalibrationTaskModel tmpModel);
      }
    }

    /// <summary>
    /// 添加任務
    /// </summary>
    /// <param name="model">智能校正任務模組</param>
    public void Enqueue(SmartCalibrationTaskModel model)
    {
      _taskQueue.Enqueue(model);
      // An AutoResetEvent keeps its signal until a wait consumes it, so a Set that lands between
      // the loop's count check and its WaitOne is not lost.
      _evStatus.Set();
    }

    /// <summary>
    /// 依裝置ID來找出佇列內任務
    /// </summary>
    /// <param name="deviceID">裝置ID</param>
    /// <returns>有就回傳智能校正任務模組<br/>反之則回傳null</returns>
    public SmartCalibrationTaskModel FindInQueueByDeviceID(string deviceID)
    {
      // Enumerating a ConcurrentQueue works on a snapshot, and the item now running is no longer
      // in the queue, so use CheckIsProcessingByDeviceID for that case.
      SmartCalibrationTaskModel model = _taskQueue.FirstOrDefault(x => x.DeviceID == deviceID);
      return model;
    }

    /// <summary>
    /// 依裝置ID來查看是否正在執行的任務
    /// </summary>
    /// <param name="deviceID">裝置ID</param>
    /// <returns>有就真<br/>反之則假</returns>
    public bool CheckIsProcessingByDeviceID(string deviceID)
    {
      if (_currentTaskModel != null)
      {
        return (_currentTaskModel.DeviceID == deviceID);
      }
      else
        return false;
    }
    #region private
    private void ProcessTaskQueue()
    {
      LogWriteLine("ProcessTaskQueue", "Queue enter");
      while (!_mainTaskCancelTS.IsCancellationRequested)
      {
        int queueCount = _taskQueue.Count;
        if (queueCount == 0)
        {
          // After waking, the loop goes back to the top, so it rechecks cancellation before it
          // looks at the queue again.
          _evStatus.WaitOne();
        }
        else
        {
          if (_taskQueue.TryDequeue(out SmartCalibrationTaskModel model))
          {
            _currentTaskModel = model;
            Task tmpTask = model.TaskAction;
            try
            {
              tmpTask.Start();
              // Tasks run one at a time per queue. A cancelled token makes Wait throw
              // OperationCanceledException; that and any exception from the task itself are
              // logged, _currentTaskModel is cleared, and the loop goes on until cancellation.
              tmpTask.Wait(_mainTaskCancelTS.Token);
            }
            catch (Exception ex)
            {
              LogWriteLine("ProcessTaskQueue", ex.Message);
            }
            finally
            {
              // Clearing in finally makes CheckIsProcessingByDeviceID return false once a task
              // ends, whether it succeeded, threw or the wait was cancelled.
              _currentTaskModel = null;
            }
          }
        }
      }
      LogWriteLine("ProcessTaskQueue", "Queue exit");
    }
    private void LogWriteLine(string method, string str)
    {
      SingletonCmd.Instance.BroadcastMsg($"SmartCalibrationTasker {_mainTaskerName} <MONITOR> [{method}]:{str}");
    }
    #endregion
  }
}
