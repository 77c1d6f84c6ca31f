// Part of the Android stand-in: the device's main thread. One queue runs Handler.Post, View.Post,
// Device.BeginInvokeOnMainThread and the continuations of awaits started on it, as on Android.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace StandIn
{
    public static class MainThread
    {
        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        static Thread thread;
        static int pending;

        /// <summary>
        /// Runs on the main thread after each turn.
        /// </summary>
        internal static event Action TurnEnded;

        /// <summary>
        /// What the app threw on the main thread; on a device each would have crashed the app.
        /// </summary>
        public static List<Exception> Crashes { get; } = new List<Exception>();

        public static DateTime LastTurn { get; private set; } = DateTime.Now;

        public static bool IsMainThread => Thread.CurrentThread == thread;

        public static bool IsBusy => Volatile.Read(ref pending) > 0;

        public static void Start()
        {
            thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        public static void Post(Action action)
        {
            Interlocked.Increment(ref pending);
            queue.Add(action);
        }

        /// <summary>
        /// Runs the function on the main thread and waits for its result.
        /// </summary>
        public static T Run<T>(Func<T> function)
        {
            if (IsMainThread)
            {
                return function();
            }
            var result = new TaskCompletionSource<T>();
            Post(() =>
            {
                try
                {
                    result.SetResult(function());
                }
                catch (Exception e)
                {
                    result.SetException(e);
                }
            });
            return result.Task.GetAwaiter().GetResult();
        }

        public static void Run(Action action)
        {
            Run(() =>
            {
                action();
                return true;
            });
        }

        static void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new MainContext());
            foreach (var action in queue.GetConsumingEnumerable())
            {
                Turn(action);
                Turn(() => TurnEnded?.Invoke());
                Interlocked.Decrement(ref pending);
                LastTurn = DateTime.Now;
            }
        }

        static void Turn(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                lock (Crashes)
                {
                    Crashes.Add(e);
                }
                Console.Error.WriteLine("main thread: " + e);
            }
        }

        class MainContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => MainThread.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state) => Run(() => d(state));

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
