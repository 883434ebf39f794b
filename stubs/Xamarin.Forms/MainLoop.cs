// Stand-in for Xamarin.Forms (stand-in only, no Forms counterpart): the single UI thread with its SynchronizationContext, timers,
// an idle check for the device runner, and the dialogs (alerts, action sheets, prompts) waiting for the user's answer.
// Device side: MainLoop.Start/Post/Invoke/WaitIdle/IsMainThread; Dialogs.Open; PendingDialog.Answer(button) (for a prompt, set Text first
// or pass the typed text as the button).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Forms.Internals
{
    public static class MainLoop
    {
        sealed class Context : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Enqueue(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));
            public override SynchronizationContext CreateCopy() => this;
            // async void methods started on the UI thread (event handlers, OnAppearing...) count as unfinished work.
            public override void OperationStarted() => Interlocked.Increment(ref s_asyncVoid);
            public override void OperationCompleted() { Interlocked.Decrement(ref s_asyncVoid); lock (s_lock) s_lastBusy = DateTime.UtcNow; }
        }

        sealed class Timer { public DateTime Due; public TimeSpan Interval; public Func<bool> Callback; public bool Background; }

        static readonly object s_lock = new object();
        static readonly Queue<Action> s_queue = new Queue<Action>();
        static readonly List<Timer> s_timers = new List<Timer>();
        static readonly Context s_context = new Context();
        static Thread s_thread;
        static bool s_running;
        static int s_http, s_asyncVoid;
        static DateTime s_lastBusy = DateTime.UtcNow;

        internal static bool IsStarted => s_thread != null;
        public static bool IsMainThread => s_thread != null && Thread.CurrentThread == s_thread;

        public static void Start()
        {
            lock (s_lock)
            {
                if (s_thread != null) return;
                HttpWatch.Install();
                s_thread = new Thread(Run) { Name = "UI", IsBackground = true };
                s_thread.Start();
            }
        }

        static void Enqueue(Action a)
        {
            Start();
            lock (s_lock) { s_queue.Enqueue(a); s_lastBusy = DateTime.UtcNow; Monitor.PulseAll(s_lock); }
        }

        public static void Post(Action action) { if (action == null) throw new ArgumentNullException(nameof(action)); Enqueue(action); }

        public static void Invoke(Action action) => Invoke<object>(() => { action(); return null; });

        public static T Invoke<T>(Func<T> func)
        {
            if (IsMainThread) return func();
            T result = default; ExceptionDispatchInfo error = null;
            using (var done = new ManualResetEventSlim())
            {
                Enqueue(() => { try { result = func(); } catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); } finally { done.Set(); } });
                done.Wait();
            }
            error?.Throw();
            return result;
        }

        // A background timer (an endless animation loop) neither keeps WaitIdle waiting nor counts as activity.
        internal static void AddTimer(TimeSpan interval, Func<bool> callback, bool background = false)
        {
            Start();
            lock (s_lock) { s_timers.Add(new Timer { Due = DateTime.UtcNow + interval, Interval = interval, Callback = callback, Background = background }); Monitor.PulseAll(s_lock); }
        }

        static void Run()
        {
            SynchronizationContext.SetSynchronizationContext(s_context);
            while (true)
            {
                Action next = null;
                bool background = false;
                lock (s_lock)
                {
                    while (next == null)
                    {
                        if (s_queue.Count > 0) { next = s_queue.Dequeue(); s_running = true; break; }
                        var now = DateTime.UtcNow;
                        var due = s_timers.Where(t => t.Due <= now).OrderBy(t => t.Due).FirstOrDefault();
                        if (due != null)
                        {
                            s_timers.Remove(due);
                            next = () => { if (due.Callback()) lock (s_lock) { due.Due = DateTime.UtcNow + due.Interval; s_timers.Add(due); } };
                            background = due.Background;
                            s_running = !background; break;
                        }
                        int wait = s_timers.Count == 0 ? 1000 : (int)Math.Clamp((s_timers.Min(t => t.Due) - now).TotalMilliseconds, 1, 1000);
                        Monitor.Wait(s_lock, wait);
                    }
                }
                try { next(); }
                catch (Exception e) { Console.Error.WriteLine("Unhandled exception on the UI thread: " + e); }
                finally { lock (s_lock) { s_running = false; if (!background) s_lastBusy = DateTime.UtcNow; } }
            }
        }

        static bool Busy(TimeSpan soon)
        {
            lock (s_lock)
            {
                var now = DateTime.UtcNow;
                return s_running || s_queue.Count > 0 || Volatile.Read(ref s_http) > 0 || s_timers.Any(t => !t.Background && t.Due - now <= soon);
            }
        }

        // True once the UI queue is empty, no timer is due within a second, and no HttpClient request is in flight, for a quiet ~250 ms
        // (1 s while an async void handler of the UI thread is still unfinished, e.g. awaiting a Task.Delay) in which the process barely used the processor.
        public static bool WaitIdle(int timeoutMs = 20000)
        {
            Start();
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            var quietSince = DateTime.MinValue;
            var cpuSince = TimeSpan.Zero;
            while (DateTime.UtcNow < end)
            {
                if (Busy(TimeSpan.FromSeconds(1))) quietSince = DateTime.MinValue;
                else
                {
                    DateTime last; lock (s_lock) last = s_lastBusy;
                    if (quietSince == DateTime.MinValue) { quietSince = DateTime.UtcNow; cpuSince = Cpu(); }
                    var quiet = TimeSpan.FromMilliseconds(Volatile.Read(ref s_asyncVoid) > 0 ? 1000 : 250);
                    if (DateTime.UtcNow - quietSince >= quiet && DateTime.UtcNow - last >= quiet)
                    {
                        // Work of the app off the UI thread (a Task.Run) still uses the processor (on a slow or busy machine): not quiet yet.
                        if ((Cpu() - cpuSince).TotalMilliseconds < (DateTime.UtcNow - quietSince).TotalMilliseconds / 4) return true;
                        quietSince = DateTime.MinValue;
                    }
                }
                Thread.Sleep(10);
            }
            return false;
        }

        static TimeSpan Cpu() { using var self = Process.GetCurrentProcess(); return self.TotalProcessorTime; }

        // Counts HttpClient requests in flight through the "HttpHandlerDiagnosticListener" events.
        sealed class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
        {
            static bool s_installed;
            internal static void Install() { if (s_installed) return; s_installed = true; DiagnosticListener.AllListeners.Subscribe(new HttpWatch()); }
            // Only the request/response events: no Activity is created, so no trace header is added to the app's requests.
            public void OnNext(DiagnosticListener listener)
            {
                if (listener.Name == "HttpHandlerDiagnosticListener") listener.Subscribe(this, (name, a, b) => name == "System.Net.Http.Request" || name == "System.Net.Http.Response");
            }
            public void OnNext(KeyValuePair<string, object> e)
            {
                if (e.Key == "System.Net.Http.Request") Interlocked.Increment(ref s_http);
                else if (e.Key == "System.Net.Http.Response") { Interlocked.Decrement(ref s_http); lock (s_lock) s_lastBusy = DateTime.UtcNow; }
            }
            public void OnCompleted() { }
            public void OnError(Exception error) { }
        }
    }

    public static class Dialogs
    {
        static readonly List<PendingDialog> s_open = new List<PendingDialog>();
        public static IReadOnlyList<PendingDialog> Open { get { lock (s_open) return s_open.ToList(); } }

        internal static Task<string> Show(Page page, string kind, string title, string message, string accept, string cancel, string destruction, string[] buttons,
            string placeholder = null, string initialValue = null, int maxLength = -1)
        {
            var d = new PendingDialog(kind, page, title, message, accept, cancel, destruction, buttons) { Placeholder = placeholder, Text = initialValue, MaxLength = maxLength };
            lock (s_open) s_open.Add(d);
            return d.Task;
        }

        internal static void Close(PendingDialog d) { lock (s_open) s_open.Remove(d); }
    }

    public class PendingDialog
    {
        readonly TaskCompletionSource<string> _tcs = new TaskCompletionSource<string>();
        readonly string _accept, _cancel, _destruction;

        internal PendingDialog(string kind, Page page, string title, string message, string accept, string cancel, string destruction, string[] buttons)
        {
            Kind = kind; Page = page; Title = title; Message = message; _accept = accept; _cancel = cancel; _destruction = destruction;
            Buttons = new[] { accept, cancel, destruction }.Concat(buttons ?? new string[0]).Where(b => b != null).ToList();
        }

        public string Kind { get; }
        public Page Page { get; }
        public string Title { get; }
        public string Message { get; }
        public IReadOnlyList<string> Buttons { get; }
        public string Placeholder { get; internal set; }
        public int MaxLength { get; internal set; }
        // The text typed into a prompt.
        public string Text { get; set; }
        internal Task<string> Task => _tcs.Task;

        // Presses a button. A prompt answers its Text for accept and null for cancel; any other string given to a prompt is typed and accepted.
        public void Answer(string button)
        {
            string result = button;
            if (Kind == "prompt")
                result = button == _cancel ? null : button == _accept ? (Text ?? "") : button;
            else if (!Buttons.Contains(button) && !(Kind == "actionsheet" && button == null))
                throw new ArgumentException($"The dialog has no button \"{button}\" (buttons: {string.Join(", ", Buttons)})", nameof(button));
            if (Kind == "prompt" && result != null && MaxLength >= 0 && result.Length > MaxLength) result = result.Substring(0, MaxLength);
            Dialogs.Close(this);
            if (MainLoop.IsStarted && !MainLoop.IsMainThread) MainLoop.Post(() => _tcs.TrySetResult(result)); else _tcs.TrySetResult(result);
        }
    }
}
