/*
 * Runs camera work as queued actions: each call wraps a delegate and its arguments, adds it to a
 * DataQueue, and OnThreadAction executes it when the queue raises EvtData. ExecuteAsync gives each
 * action its own AsyncManualResetEvent, awaits it, then either rethrows the exception the action
 * stored or returns its result. BeginExecute queues without an event, so nothing reports
 * completion and a thrown exception is not stored. Finish calls Break on the queue.
 */
using Branelor.DataStream;
using System;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;

namespace Branelor.VideoControl.IO
{
  internal class CameraThread
  {
    /// <summary>
    /// Both delegate shapes take loose object arguments; the generic one also returns a value,
    /// which ThreadAction&lt;TResult&gt; keeps as Result.
    /// </summary>
    public delegate void ActionDelegate(params object[] parameter);    
    public delegate T ActionDelegate<out T>(params object[] parameter);

    /// <summary>
    /// Lets one queue hold both void and value-returning actions.
    /// </summary>
    private interface IThreadAction
    {
      void Execute();
    }

    private class ThreadAction : IThreadAction
    {
      public ActionDelegate Action { get; }
      public object[] Parameter { get; }
      public AsyncManualResetEvent ResetEvent { get; }
      public Exception Error { get; private set; }

      /// <summary>
      /// Without an event, ResetEvent stays null, so the catch filter in Execute is false and
      /// exceptions leave Execute uncaught.
      /// </summary>
      public ThreadAction(ActionDelegate action, object[] parameter)
      {
        Action = action;
        Parameter = parameter;
      }
      public ThreadAction(AsyncManualResetEvent resetEvent, ActionDelegate action, object[] parameter) 
        : this(action, parameter)
      {
        ResetEvent = resetEvent;
      }

      /// <summary>
      /// The event is set after the action returns or throws; with an event, a thrown exception is
      /// kept for the awaiting caller.
      /// </summary>
      public void Execute()
      {
        try
        {
          Action.Invoke(Parameter);
        }
        catch (Exception e) when (ResetEvent != null)
        {
          Error = e;
        }
        // Reached both after a normal return and after a caught exception, so an awaiting caller
        // is always released.
        ResetEvent?.Set();
      }      
    }

    private class ThreadAction<TResult> : IThreadAction
    {
      public ActionDelegate<TResult> Action { get; }
      public object[] Parameter { get; }
      public AsyncManualResetEvent ResetEvent { get; }
      public TResult Result { get; private set; }
      public Exception Error { get; private set; }

      public ThreadAction(ActionDelegate<TResult> action, params object[] parameter)
      {
        Action = action;
        Parameter = parameter;
      }
      /// <summary>
      /// Because parameter is already an object[], passing it to the params constructor hands over
      /// that same array rather than wrapping it in a one-element array.
      /// </summary>
      public ThreadAction(AsyncManualResetEvent resetEvent, ActionDelegate<TResult> action, params object[] parameter) 
        : this(action, parameter)
      {
        ResetEvent = resetEvent;
      }

      public void Execute()
      {
        // Result, or the exception thrown, is written before the event is set, so ExecuteAsync
        // reads it only after it is filled in.
        try
        {
          Result = Action.Invoke(Parameter);
        }
        catch (Exception e) when (ResetEvent != null)
        {
          Error = e;
        }
        ResetEvent?.Set();       
      }
    }

    private DataQueue<IThreadAction> threadActionQueue;

    public CameraThread()
    {
      threadActionQueue = new DataQueue<IThreadAction>();
      // Every action added through ExecuteAsync or BeginExecute is run by OnThreadAction when the
      // queue raises it.
      threadActionQueue.EvtData += OnThreadAction;
      threadActionQueue.Start();
    }

    private void OnThreadAction(object sender, IThreadAction e)
    {
      e.Execute(); 
    }

    public async Task ExecuteAsync(ActionDelegate action, params object[] parameter)
    {
      AsyncManualResetEvent resetEvent = new AsyncManualResetEvent();
      ThreadAction threadAction = new ThreadAction(resetEvent, action, parameter);     
      threadActionQueue.Add(threadAction);
      // This wait has no timeout; it ends only when Execute calls Set, so an action that never
      // returns leaves the caller waiting.
      await resetEvent.WaitAsync();
      if (threadAction.Error != null)
      {
        // Rethrows the action's exception here with its original stack trace kept, rather than as
        // a new exception.
        ExceptionDispatchInfo.Capture(threadAction.Error).Throw();
      }
    }

    public async Task<T> ExecuteAsync<T>(ActionDelegate<T> action, params object[] parameter)
    {
      AsyncManualResetEvent resetEvent = new AsyncManualResetEvent();
      ThreadAction<T> threadAction = new ThreadAction<T>(resetEvent, action, parameter);
      threadActionQueue.Add(threadAction);
      await resetEvent.WaitAsync();
      if (threadAction.Error != null)
      {
        ExceptionDispatchInfo.Capture(threadAction.Error).Throw();
      }
      return threadAction.Result;
    }

    /// <summary>
    /// No event is attached, so the caller cannot await the action or see its errors.
    /// </summary>
    public void BeginExecute(ActionDelegate action, params object[] parameter)
    {
      ThreadAction threadAction = new ThreadAction(action, parameter);      
      threadActionQueue.Add(threadAction);      
    }

    public void Finish()
    {
      threadActionQueue.Break();
    }
  }
}
