using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.BaseData;

namespace TALRAREL.Mobile.Utils
{
    /// <summary>
    /// Base for a periodic worker: one run as soon as StartTask is called, then a run on each timer
    /// tick while no run is in progress and no pause is requested. The interval, token source and
    /// task are static, so they are shared by every instance.
    /// </summary>
    public abstract class talrarelBackgroundTask
    {
        // The registered Task instance.
        private static Task taskBackground;

        // The token source for stopping the task at the end.
        // A cancellation token source is used to create the cancellation token.
        private static CancellationTokenSource tokenSource;
        private static TimeSpan timeSpanInterval;
        private bool isTaskRunning;
        private bool isPauseRequested;

        public talrarelBackgroundTask(TimeSpan intervalTimeSpan)
        {
            timeSpanInterval = intervalTimeSpan;
            // Each construction replaces the shared token source, so CancelTask only reaches work
            // started after the newest construction.
            tokenSource = new CancellationTokenSource();
        }
        public enum SystemModels { State, Country }

        /// <summary>
        /// Starts one sync per listed model, in order. The sync calls are not awaited, so this
        /// returns before they finish. A repeated model starts its sync twice, and an empty array
        /// does nothing.
        /// </summary>
        protected virtual void RunImmediately(params SystemModels[] systemModels)
        {
            foreach (SystemModels sysModel in systemModels)
            {
                switch (sysModel)
                {
                    case SystemModels.State:
                        // Set off a sync of the states only
                        var dalStates = new talrarelStateDAL();
                        dalStates.SyncStatesAsync();
                        break;
                    case SystemModels.Country:
                        // Set off the Countries Sync Async Method
                        var dalCountries = new talrarelCountryDAL();
                        dalCountries.SyncCountryAsync();
                        break;
                }
            }
        }
        protected virtual void RunImmediately()
        {
            //override this method if you wish to run sync as soon as the app starts.
        }
        protected virtual void RunOnEveryTimeInterval()
        {
            //override this method to set a timer for task to run while app is running.
        }

        protected internal void StartTask()
        {
            // The token stops the timer and keeps queued runs from starting. A run already
            // executing is not interrupted.
            var token = tokenSource.Token;
            isTaskRunning = false;

            // Register your task instance.
            taskBackground = Task.Run(() =>
            {
                isTaskRunning = true;
                RunImmediately();
                // The assistant work runs in the same task, after the immediate work, and only
                // when UseAssistant is true.
                if (talrarelConfigurations.UseAssistant == true)
                    RunAI();
                isTaskRunning = false;

            }, token);

            // Create a timer
            Device.StartTimer(timeSpanInterval, () =>
            {
                // If cancellation is requested, stop the timer
                if (token.IsCancellationRequested)
                {
                    // Stop the timer instance
                    return false;
                }

                // A tick that finds a run in progress or a pause requested is skipped, not queued.
                // The timer keeps ticking either way.
                if (!isTaskRunning && !isPauseRequested)
                {
                    // register the task insance
                    taskBackground = Task.Run(() =>
                    {
                        isTaskRunning = true;
                        RunOnEveryTimeInterval();
                        if (talrarelConfigurations.UseAssistant == true)
                            RunAI();
                        isTaskRunning = false;

                    }, token);
                }

                // Keep the timer running.
                return true;
            });
        }
        /// <summary>
        /// After cancellation the timer stops at its next tick. RestartTask does not undo this;
        /// only a new instance's constructor supplies a fresh token source.
        /// </summary>
        protected internal void CancelTask()
        {
            if(tokenSource != null)
            {
                if (tokenSource.Token.CanBeCanceled)
                    tokenSource.Cancel();
            }
        }

        /// <summary>
        /// Only timer runs are skipped. A run in progress finishes, and the timer keeps ticking.
        /// </summary>
        protected internal void PauseTask()
        {
            isPauseRequested = true;
        }

        protected internal void RestartTask()
        {
            isPauseRequested = false;
        }

        /// <summary>
        /// Blocks the worker thread on GetAIData so that Crawl starts only after the fetch
        /// completes. Exceptions from either step are written to debug output and swallowed, so
        /// they never stop the timer.
        /// </summary>
        private void RunAI()
        {
            try
            {
                var dalAIIndex = new talrarelAssistantDAL();
                dalAIIndex.GetAIData().GetAwaiter().GetResult();

                dalAIIndex.Crawl();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex);
            }
        }
    }
}
