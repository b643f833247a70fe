// The device's main (UI) thread: one thread running queued callbacks, as Android's looper does.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Device
{
    public sealed class MainLoop : SynchronizationContext
    {
        readonly BlockingCollection<(SendOrPostCallback Callback, object State)> m_queue =
            new BlockingCollection<(SendOrPostCallback, object)>();
        readonly Thread m_thread;

        public MainLoop()
        {
            m_thread = new Thread(Run) { Name = "main", IsBackground = true };
            m_thread.Start();
        }

        // An exception that escaped a queued callback; the loop stops, as Android ends the app.
        public Exception Crash { get; private set; }

        public bool IsMainThread => Thread.CurrentThread == m_thread;

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }

        public override void Post(SendOrPostCallback callback, object state)
        {
            try
            {
                m_queue.Add((callback, state));
            }
            catch (InvalidOperationException)
            {
                // The loop has stopped.
            }
        }

        /// <summary>
        /// Unlike the base SynchronizationContext, which runs the callback at once on the calling
        /// thread, this queues it to the main thread and waits, and an exception from the callback
        /// comes back wrapped in InvalidOperationException.
        /// </summary>
        public override void Send(SendOrPostCallback callback, object state)
        {
            Invoke(() => callback(state));
        }

        // Runs the action on the main thread and waits; its exception is thrown to the caller.
        public void Invoke(Action action)
        {
            if (IsMainThread)
            {
                action();
                return;
            }
            if (Crash != null)
            {
                throw new InvalidOperationException("The app has crashed: " + Crash.Message, Crash);
            }
            Exception error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                Post(_ =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                    done.Set();
                }, null);
                while (!done.Wait(100))
                {
                    if (Crash != null || m_queue.IsAddingCompleted)
                    {
                        throw new InvalidOperationException("The app has crashed: " + Crash?.Message, Crash);
                    }
                }
            }
            if (error != null)
            {
                throw new InvalidOperationException(error.Message, error);
            }
        }

        public void Stop()
        {
            m_queue.CompleteAdding();
        }

        void Run()
        {
            SetSynchronizationContext(this);
            foreach ((SendOrPostCallback callback, object state) in m_queue.GetConsumingEnumerable())
            {
                try
                {
                    callback(state);
                }
                catch (Exception e)
                {
                    Crash = e;
                    Console.Error.WriteLine("FATAL EXCEPTION: main");
                    Console.Error.WriteLine(e);
                    m_queue.CompleteAdding();
                }
            }
        }
    }
}
