using System.Threading;
using System.Threading.Tasks;


namespace Branelor.VideoControl.IO
{
  public class AsyncManualResetEvent
  {
    /// <summary>
    /// The source is swapped whole by Reset, so a waiter that took the old task is never released
    /// by a later Set.
    /// </summary>
    private volatile TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();

    public Task<bool> WaitAsync() { return tcs.Task; }

    /// <summary>
    /// Each call gets its own timer and task; when the timer fires first, only this call's task
    /// completes with false, and the event and its other waiters stay as they are.
    /// </summary>
    public Task<bool> WaitAsync(int timeout)
    {
      TaskCompletionSource<bool> waiter = new TaskCompletionSource<bool>();
      Timer timer = new Timer(OnTimerElapsed, waiter, timeout, Timeout.Infinite);
      tcs.Task.ContinueWith(task => waiter.TrySetResult(task.Result));
      waiter.Task.ContinueWith(task => timer.Dispose());
      return waiter.Task;
    }

    private void OnTimerElapsed(object state)
    {
      ((TaskCompletionSource<bool>)state).TrySetResult(false);
    }

    public void Set(bool result = true)
    {
      tcs.TrySetResult(result);
    }
    public void Reset()
    {
      while (true)
      {
        // Retries until either the current source is still pending or it was swapped for a fresh
        // one without a concurrent replacement.
        var tcs = this.tcs;
        if (!tcs.Task.IsCompleted ||
            Interlocked.CompareExchange(ref this.tcs, new TaskCompletionSource<bool>(), tcs) == tcs)
          return;
      }
    }
  }
}
