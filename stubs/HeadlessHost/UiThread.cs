// Stand-in for the OS's UI thread and its dispatcher: one thread of its own that runs what is
// dispatched to it in order, with a SynchronizationContext that posts back to it.
using System.Collections.Concurrent;

namespace HeadlessHost;

/// <summary>
/// Runs each dispatched action in queue order on one background thread named UI, whose
/// SynchronizationContext posts continuations back onto that queue, so awaits begun there resume
/// there. InvokeAsync dispatches a call and unwraps the task it starts, so callers also wait for
/// its asynchronous work.
/// </summary>
public sealed class UiThread : IDispatcher, IDispatcherProvider, IDisposable
{
    private readonly BlockingCollection<Action> _queue = [];
    private readonly Thread _thread;

    public UiThread()
    {
        _thread = new Thread(Run) { IsBackground = true, Name = "UI" };
        _thread.Start();
    }

    public bool IsDispatchRequired => Thread.CurrentThread != _thread;

    public bool Dispatch(Action action)
    {
        _queue.Add(action);
        return true;
    }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        _ = Task.Delay(delay).ContinueWith(_ => Dispatch(action), TaskScheduler.Default);
        return true;
    }

    public IDispatcherTimer CreateTimer() => new Timer(this);

    public IDispatcher? GetForCurrentThread() => this;

    /// <summary>Runs <paramref name="action"/> on this thread and waits for it.</summary>
    public Task InvokeAsync(Action action) => InvokeAsync(() =>
    {
        action();
        return true;
    });

    public Task<T> InvokeAsync<T>(Func<T> function) => InvokeAsync(() => Task.FromResult(function()));

    /// <summary>Runs <paramref name="function"/> on this thread and waits for the task it starts.</summary>
    public Task<T> InvokeAsync<T>(Func<Task<T>> function)
    {
        var result = new TaskCompletionSource<Task<T>>();
        Dispatch(() => result.SetResult(function()));
        return result.Task.Unwrap();
    }

    public Task InvokeAsync(Func<Task> function) => InvokeAsync(async () =>
    {
        await function();
        return true;
    });

    public void Dispose() => _queue.CompleteAdding();

    private void Run()
    {
        SynchronizationContext.SetSynchronizationContext(new Context(this));
        foreach (Action action in _queue.GetConsumingEnumerable())
            action();
    }

    private sealed class Context(UiThread thread) : SynchronizationContext
    {
        public override void Post(SendOrPostCallback callback, object? state) => thread.Dispatch(() => callback(state));
    }

    private sealed class Timer(UiThread thread) : IDispatcherTimer
    {
        private System.Threading.Timer? _timer;

        public TimeSpan Interval { get; set; }

        public bool IsRepeating { get; set; } = true;

        public bool IsRunning => _timer is not null;

        public event EventHandler? Tick;

        public void Start()
        {
            Stop();
            _timer = new System.Threading.Timer(_ => thread.Dispatch(OnTick), null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
        }

        public void Stop()
        {
            _timer?.Dispose();
            _timer = null;
        }

        private void OnTick()
        {
            if (!IsRepeating)
                Stop();
            Tick?.Invoke(this, EventArgs.Empty);
        }
    }
}
