/*
 * Runs background work on the thread pool and keeps a locked list of the tasks still running.
 * AddTask wraps each delegate with Start/End logging, error logging and a per-task logger tagged
 * with the task id and name, and removes the task from the list when it finishes. AddTaskLoop
 * builds on AddTask: it polls a check every 500 ms (or a supplied delay) and runs the action when
 * the check passes. On any exception it waits a jittered delay before restarting, with
 * JitterHelper_Task raising the delay exponent on each consecutive failure.
 */
using Mivatix.Utility.Model;
using Mivatix.Utility.Model.Utility;
using Serilog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;

namespace OMSGateway.Model
{
    /// <summary>
    /// 管理所有正在進行中的Task
    /// </summary>
    public class TaskManager
    {
        /// <summary>
        /// 記錄現在所有被執行中的Task
        /// </summary>
        private List<Task> _tasks { get; set; }

        private ILogger _logger { get; set; }

        public TaskManager(ILogger logger)
        {
            _tasks = new List<Task>();
            _logger = logger;
        }

        private object _TaskListLocker { get; set; } = new object();

        /// <summary>
        /// Logger以外把它當全域 
        /// </summary>
        /// <param name="name"></param>
        /// <param name="action"></param>
        /// <returns></returns>
        public Task AddTaskLoop(string name, Func<TimeSpan, bool> check, Action<ILogger> action, Func<int> getDelayMS = null)
        {
            // The synchronous action is wrapped in an async delegate so both overloads share one
            // loop. Task.Delay(0) is already complete, so the action runs straight away.
            return AddTaskLoop(name, check, async (logger) => { await Task.Delay(0); action(logger); }, getDelayMS);
        }

        public Task AddTaskLoop(string name, Func<TimeSpan, bool> check, Func<ILogger, Task> action, Func<int> getDelayMS = null)
        {
            Func<ILogger, Task> action2 = async (logger) =>
            {
                JitterHelper_Task jitterReconnect = new JitterHelper_Task();

                while (true)
                {
                    try
                    {
                        // check receives the time since the action last ran, or since the loop
                        // last (re)started.
                        Stopwatch sw = Stopwatch.StartNew();

                        while (true)
                        {
                            if (check(sw.Elapsed))
                            {
                                await action(logger);
                                sw.Restart();
                            }

                            await Task.Delay(getDelayMS == null ? 500 : getDelayMS());
                            // Each pass that gets this far resets the backoff, so only failures
                            // with no good pass between them raise the exponent.
                            jitterReconnect.Reset();
                        }
                    }
                    catch (Exception ex)
                    {
                        SeriLogHelper.StaticLogError(logger, "Task Loop", ex);
                        // The first failure waits Jitter.GetMS(0), the next GetMS(1), and so on.
                        // The outer while then restarts the inner loop with a fresh stopwatch.
                        double reConnectionMS = jitterReconnect.Next();
                        logger.Information($"Rerun after {reConnectionMS} ms.");

                        await Task.Delay(TimeSpan.FromMilliseconds(reConnectionMS));
                    }
                }
            };
            return AddTask(name, action2);
        }

        /// <summary>
        /// 一般的Task都用這個去建立
        /// </summary>
        /// <param name="name">Task的名字</param>
        /// <param name="action">輸入logger的Action</param>
        /// <returns></returns>
        public Task AddTask(string name, Func<ILogger, Task> action)
        {
            ILogger taskLogger = null;

            // Logs go through _logger until the tagged logger is assigned just after Task.Run,
            // because the task may start before that assignment.
            ILogger GetLogger() => taskLogger ?? _logger;

            async Task action2()
            {
                GetLogger().Information("Start");

                try
                {
                    await action(GetLogger());
                }
                catch (Exception ex)
                {
                    GetLogger().Error("Task Catch error");
                    GetLogger().Error(ex, "{Exception}", ex);
                    // Rethrowing makes the returned task fault. AddTaskLoop's delegate catches
                    // everything itself, so its tasks do not end here.
                    throw;
                }
                finally
                {
                    GetLogger().Information("End");
                }
            }

            Task task = Task.Run(action2);
            // For example, name "Sync" on task id 7 gives tag "Task7_Sync".
            taskLogger = _logger.ForContext("Tag", $"Task{task.Id}_{name}");

            lock (_TaskListLocker)
            {
                _tasks.Add(task);
                GetLogger().Information("Add to list");
            }

            // Runs on completion whether the task succeeded, faulted or was cancelled, so the list
            // holds only unfinished tasks.
            task.ContinueWith(completedTask =>
            {
                GetLogger().Information("Is complete");
                lock (_TaskListLocker) { _tasks.Remove(completedTask); }
                GetLogger().Information("Removed from list");
            });

            return task;
        }
    }

    public class JitterHelper_Task
    {
        internal JitterHelper Jitter;

        internal int MaxExponent => 12;

        internal int Exponent;

        internal JitterHelper_Task()
        {
            Jitter = new JitterHelper();
            Exponent = 0;
        }

        internal void Reset() => Exponent = 0;

        internal double Next()
        {
            double res = Jitter.GetMS(Exponent);
            // The exponent is capped at MaxExponent 12, so from the 13th consecutive failure every
            // delay comes from GetMS(12).
            Exponent = Math.Min(MaxExponent, Exponent + 1);
            return res;
        }
    }
}
