// Stands in for the phone platform (Android) of Xamarin.Forms, headless: the UI thread and its looper. One
// dedicated thread runs a queue of actions, with a SynchronizationContext installed on it, so that the async
// continuations of code started on it come back to it, as they do on the phone's UI thread.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace XamarinForms.Platform
{
    internal class MainThreadDispatcher
    {
        readonly BlockingCollection<Action> mQueue = new BlockingCollection<Action>();
        readonly Thread mThread;

        public MainThreadDispatcher()
        {
            mThread = new Thread(Run) { IsBackground = true, Name = "Main thread" };
            mThread.Start();
        }

        public bool IsMainThread => Thread.CurrentThread == mThread;

        public void BeginInvoke(Action action)
        {
            mQueue.Add(action);
        }

        public void Invoke(Action action)
        {
            if (IsMainThread)
            {
                action();
                return;
            }

            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                BeginInvoke(() =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception ex)
                    {
                        error = ex;
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
            }

            if (error != null)
                throw error;
        }

        void Run()
        {
            SynchronizationContext.SetSynchronizationContext(new MainThreadSynchronizationContext(this));

            foreach (var action in mQueue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    // An exception from a queued action is only written to the error output, and
                    // the loop goes on with the next action. On Android, an exception left
                    // unhandled on the UI thread ends the app.
                    Platform.OnUnhandledException(ex);
                }
            }
        }

        class MainThreadSynchronizationContext : SynchronizationContext
        {
            readonly MainThreadDispatcher mDispatcher;

            public MainThreadSynchronizationContext(MainThreadDispatcher dispatcher)
            {
                mDispatcher = dispatcher;
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                mDispatcher.BeginInvoke(() => d(state));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                mDispatcher.Invoke(() => d(state));
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }
        }
    }
}
