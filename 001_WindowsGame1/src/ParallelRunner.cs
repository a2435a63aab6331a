using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WindowsGame1.Stats;

namespace WindowsGame1
{
    /// <summary>
    /// Holds how many extra threads RunWorkers starts beside the calling thread.
    /// </summary>
    internal static class ParallelRunnerHelper
    {
        internal static int WorkerCount { get => workerCount; set => workerCount = value; }

        /// <summary>
        /// One processor is left for the calling thread, which also runs a worker; on a single-core
        /// machine this is zero and only the caller works.
        /// </summary>
        static int workerCount = Environment.ProcessorCount - 1;
    }

    /// <summary>
    /// Derived class needs to set Worker property or handle Worker component
    /// </summary>
    /// <typeparam name="TCollection"></typeparam>
    public class ParallelRunner<TCollection>
    {
        public class Result
        { }

        /// <summary>
        /// Runs Worker on every available thread, including the calling one.
        /// Each worker is handed a getter that returns the next element of the collection, or the default value once it is exhausted.
        /// </summary>
        /// <param name="collection"></param>
        /// <param name="perf"></param>
        /// <param name="func"></param>
        /// <param name="input"></param>
        public void RunWorkers(IEnumerable<TCollection> collection, Performance perf, Performance.TimedFunction func, Input input)
        {
            perf?.RecordStopwatchEvent(func, Performance.FunctionStartOrEnd.Start, 0);
            var tasks = new Task[ParallelRunnerHelper.WorkerCount];
            // The cast needs TCollection to be a reference type; for a value type the enumerator
            // is not an IEnumerator<object> and the cast throws.
            enumerator = (IEnumerator<object>)collection.GetEnumerator();

            for (int thread = 1; thread <= ParallelRunnerHelper.WorkerCount; thread++)
            {
                // Copying the loop variable gives each task its own thread index in its timing
                // events.
                var threadcpy = thread;
                var task = Task.Factory.StartNew(() => workerWrapper(threadcpy, perf, func, input));
                tasks[thread - 1] = task;
            }
            // The calling thread works as worker 0 instead of sitting idle while the tasks run.
            workerWrapper(0, perf, func, input);

            // The end event for thread 0 is recorded before waiting, so it covers the caller's own
            // work, not the wait for the other tasks.
            perf?.RecordStopwatchEvent(func, Performance.FunctionStartOrEnd.End, 0);
            // Waits until every task completes, so RunWorkers only returns after all workers have
            // drained the collection; a worker's exception is thrown here.
            Task.WaitAll(tasks);
        }

        private void workerWrapper(int thread, Performance perf, Performance.TimedFunction func, Input input)
        {
            perf?.RecordStopwatchEvent(func, Performance.FunctionStartOrEnd.Start, thread);
            Worker(input, GetNext);
            perf?.RecordStopwatchEvent(func, Performance.FunctionStartOrEnd.End, thread);
        }

        private object enumeratorLock = new object();
        /// <summary>
        /// Workers share one enumerator, so MoveNext and Current are read together under the lock;
        /// each element goes to exactly one worker.
        /// </summary>
        protected TCollection GetNext()
        {
            lock (enumeratorLock)
            {
                if (enumerator.MoveNext())
                    return (TCollection)enumerator.Current;
                // Workers treat the default value as the end of the work, so a default element
                // inside the collection would stop them early.
                return default(TCollection);
            }
        }
        IEnumerator<object> enumerator;
        public class Input
        {
            public Input() { }
        }

        public Func<Input, Func<TCollection>, Result> Worker { get; set; } 
    }
}
