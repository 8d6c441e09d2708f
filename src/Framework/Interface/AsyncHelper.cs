/*
 * Runs one parameterless delegate on its own background thread and lets the caller wait for it and
 * collect its return value or exception. Each constructor stores the parent script and a single
 * delegate, then calls Run, so the work starts before the constructor returns. The worker writes
 * the result or exception into fields and then sets a manual-reset event. Wait and EndAsync block
 * on that event, so they read the fields only after the worker has finished writing them. Failures
 * are also reported through the parent's Debug and DebugException methods.
 */
using System;
using System.Threading;

namespace LORREVEX.Framework.Interface
{
    public class AsyncHelper
    {
        private Thread thread;
        private readonly VoidDelegate voidDelegate;
        private readonly DoubleDelegate doubleDelegate;
        private readonly DoubleArrayDelegate doubleArrayDelegate;
        private readonly StringDelegate stringDelegate;
        private readonly StringArrayDelegate stringArrayDelegate;
        /// <summary>
        /// Boxed return value of the delegate; it stays null for the void delegate or when the
        /// delegate threw.
        /// </summary>
        private object result;
        private Exception asyncException;
        private readonly Script parent;
        /// <summary>
        /// Set when the worker finishes and never reset, so every later Wait or EndAsync returns at
        /// once.
        /// </summary>
        private readonly ManualResetEvent manualResetEvent = new ManualResetEvent(false);
        private string name = String.Empty;

        public AsyncHelper(Script parent, string instanceName, VoidDelegate asyncDelegate)
        {
            this.parent = parent;
            this.voidDelegate = asyncDelegate;
            Run(instanceName);
        }

        public AsyncHelper(Script parent, string instanceName, DoubleDelegate asyncDelegate)
        {
            this.parent = parent;
            this.doubleDelegate = asyncDelegate;
            Run(instanceName);
        }

        public AsyncHelper(Script parent, string instanceName, DoubleArrayDelegate asyncDelegate)
        {
            this.parent = parent;
            this.doubleArrayDelegate = asyncDelegate;
            Run(instanceName);
        }

        public AsyncHelper(Script parent, string instanceName, StringDelegate asyncDelegate)
        {
            this.parent = parent;
            this.stringDelegate = asyncDelegate;
            Run(instanceName);
        }

        public AsyncHelper(Script parent, string instanceName, StringArrayDelegate asyncDelegate)
        {
            this.parent = parent;
            this.stringArrayDelegate = asyncDelegate;
            Run(instanceName);
        }

        public string Name 
        { 
            get { return this.name; } 
        }

        /// <summary>
        /// Name is assigned before the thread starts, so it can already be read while the delegate
        /// runs.
        /// </summary>
        private void Run(string instanceName)
        {
            this.name = instanceName;
            this.thread = new Thread(ThreadStart);
            // As a background thread, it does not keep the process alive if the delegate is still
            // running at exit.
            this.thread.IsBackground = true;
            this.thread.Start();
        }

        private void ThreadStart()
        {
            try
            {
                // At most one delegate field is non-null, so at most one branch runs; passing a
                // null delegate leaves result null.
                if (this.voidDelegate != null)
                {
                    this.voidDelegate();
                }
                else if(this.doubleDelegate != null)
                {
                    this.result = this.doubleDelegate();
                }
                else if (this.doubleArrayDelegate != null)
                {
                    this.result = this.doubleArrayDelegate();
                }
                else if (this.stringDelegate != null)
                {
                    this.result = this.stringDelegate();
                }
                else if (this.stringArrayDelegate != null)
                {
                    this.result = this.stringArrayDelegate();
                }
            }
            catch (ThreadAbortException ex)
            {
                // An abort is logged and waiters are woken before the abort is re-raised;
                // asyncException stays null, so EndAsync afterwards returns a null result instead
                // of throwing.
                this.parent.Debug(ex.Message);
                this.manualResetEvent.Set();
            }
            catch (Exception ex)
            {
                // Stored so EndAsync can rethrow it on the caller's thread; the event below is
                // still set, so waiters are not left blocked.
                this.asyncException = ex;
                this.parent.DebugException(ex);
            }
            this.manualResetEvent.Set();
        }

        /// <summary>
        /// Returns false on timeout instead of throwing and never rethrows a stored failure;
        /// EndAsync delivers the outcome.
        /// </summary>
        public bool Wait(int millisecondsTimeout)
        {
            return this.manualResetEvent.WaitOne(millisecondsTimeout, false);
        }

        public object EndAsync(int millisecondsTimeout)
        {
            // The error is checked after waiting, so a failure that happens during the wait is
            // rethrown. Rethrowing here also replaces the original stack trace.
            if (this.manualResetEvent.WaitOne(millisecondsTimeout, false))
            {
                if (this.asyncException != null)
                {
                    throw this.asyncException;
                }
                return this.result;
            }
            else throw new TimeoutException();
        }

        public void Abort()
        {
            if (this.thread != null)
            {
                this.thread.Abort();
            }
        }

        public bool IsAlive
        {
            get { return this.thread.IsAlive; }
        }

    }
}
