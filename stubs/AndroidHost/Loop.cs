// Stand-in for Android's main thread: one loop that runs the app's work items in order. It is the
// MAUI dispatcher and the SynchronizationContext, so async void handlers and their awaits stay on it.
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Diagnostics.Tracing;
using Microsoft.Maui.Dispatching;

namespace AndroidHost;

public class Loop : SynchronizationContext, IDispatcher, IDispatcherProvider
{
    readonly BlockingCollection<Action> queue = new();
    readonly HttpRequests requests = new();
    Thread thread;

    public List<Exception> Crashes { get; } = new();

    // This thread is the loop: work runs on it, with the loop as its context.
    public void Attach() => thread = Thread.CurrentThread;

    public void Invoke(Action work)
    {
        var previous = Current;
        SetSynchronizationContext(this);
        try { work(); }
        finally { SetSynchronizationContext(previous); }
    }

    public override void Post(SendOrPostCallback d, object state) => queue.Add(() => d(state));

    public override void Send(SendOrPostCallback d, object state)
    {
        if (Thread.CurrentThread == thread) d(state);
        else { using var done = new ManualResetEventSlim(); queue.Add(() => { d(state); done.Set(); }); done.Wait(); }
    }

    // Runs one work item, waiting for it at most the given time.
    public bool RunOne(int waitMilliseconds)
    {
        if (!queue.TryTake(out var work, waitMilliseconds)) return false;
        try { Invoke(work); }
        catch (Exception e)
        {
            // On Android an unhandled exception ends the app; here it is shown and kept.
            Crashes.Add(e);
            Console.WriteLine($"CRASH: {e}");
        }
        return true;
    }

    // Runs work until none has come for a while and no request is waiting for an answer.
    public void Settle(int quietMilliseconds = 150, int maxMilliseconds = 15000)
    {
        var watch = Stopwatch.StartNew();
        var quietSince = watch.ElapsedMilliseconds;
        while (watch.ElapsedMilliseconds < maxMilliseconds)
        {
            if (RunOne(20) || requests.InFlight > 0) quietSince = watch.ElapsedMilliseconds;
            else if (watch.ElapsedMilliseconds - quietSince >= quietMilliseconds) return;
        }
    }

    // Runs work until the condition holds; false if it does not within the time.
    public bool RunUntil(Func<bool> condition, int maxMilliseconds = 15000)
    {
        var watch = Stopwatch.StartNew();
        while (!condition())
        {
            if (watch.ElapsedMilliseconds > maxMilliseconds) return false;
            RunOne(20);
        }
        return true;
    }

    // IDispatcher
    public bool IsDispatchRequired => Thread.CurrentThread != thread;

    public bool Dispatch(Action action)
    {
        queue.Add(action);
        return true;
    }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        Task.Delay(delay).ContinueWith(_ => queue.Add(action));
        return true;
    }

    public IDispatcherTimer CreateTimer() => new LoopTimer(this);

    // IDispatcherProvider
    public IDispatcher GetForCurrentThread() => this;

    class LoopTimer : IDispatcherTimer
    {
        readonly Loop loop;
        Timer timer;

        public LoopTimer(Loop loop) => this.loop = loop;

        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning => timer != null;
        public event EventHandler Tick;

        public void Start()
        {
            Stop();
            timer = new Timer(_ => loop.Dispatch(() =>
            {
                if (!IsRepeating) Stop();
                Tick?.Invoke(this, EventArgs.Empty);
            }), null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
        }

        public void Stop()
        {
            timer?.Dispose();
            timer = null;
        }
    }

    // Counts the app's HTTP requests, so that the host can tell when the app is waiting on one.
    class HttpRequests : EventListener
    {
        public int InFlight;

        protected override void OnEventSourceCreated(EventSource source)
        {
            if (source.Name == "System.Net.Http") EnableEvents(source, EventLevel.Informational);
        }

        protected override void OnEventWritten(EventWrittenEventArgs e)
        {
            if (e.EventName == "RequestStart") Interlocked.Increment(ref InFlight);
            if (e.EventName == "RequestStop") Interlocked.Decrement(ref InFlight);
        }
    }
}
