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
    private Timer timer;

    public Task<bool> WaitAsync() { return tcs.Task; }

    /// <summary>
    /// Each call replaces the previous timer; when it fires first, the task completes with false
    /// instead of true.
    /// </summary>
    public Task<bool> WaitAsync(int timeout)
    {
      timer = new Timer(OnTimerElapsed, null, timeout, Timeout.Infinite);
      return tcs.Task;
    }

    private void OnTimerElapsed(object state)
    {
      if (!tcs.Task.IsCompleted)
      {
        Set(false);
      }
      timer.Dispose();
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
