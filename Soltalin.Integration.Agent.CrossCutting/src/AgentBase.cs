/*
 * Runs a subclass's Process work over and over on the calling thread until told to stop. MainLoop
 * calls Process through ResilientProcess, which retries failures that CanHandle accepts. Unless
 * Server is set, MainLoop then waits PollingInterval before the next pass. The loop is controlled
 * by KeepLooping, a flag that starts false and is guarded by a reader-writer lock. A caller must
 * set the flag to true before calling MainLoop. Dispose clears the flag and then releases the
 * lock.
 */
using System;
using System.Threading;

using Soltalin.Integration.Agent.CrossCutting.IoC.Common;


namespace Soltalin.Integration.Agent.CrossCutting.IoC
{
    public abstract class AgentBase : IDisposable
    {
        /// <summary>
        /// Written into the error log so that failures can be traced to one agent instance.
        /// </summary>
        public Guid Guid { get; set; } = Guid.NewGuid();

        protected readonly ILogger Logger;

        public AgentBase(ILogger Logger)
        {
            this.Logger = Logger;
        }

        /// <summary>
        /// Measured in milliseconds, because MainLoop counts it down in 100 ms sleeps.
        /// </summary>
        public int PollingInterval { get; set; }

        private bool _keepLooping;
        public bool KeepLooping
        {
            // After Dispose, which may run on another thread while MainLoop reads this, the lock
            // is gone and the flag, already false, is used as it is.
            get
            {
                var locker = _locker;
                if (locker == null) { return _keepLooping; }
                locker.EnterReadLock();
                try
                {
                    return _keepLooping;
                }
                finally
                {
                    locker.ExitReadLock();
                }
            }

            set
            {
                // The field is read once into a local, so the null check and the lock calls use
                // the same object even if Dispose clears _locker at the same time.
                var locker = _locker;
                if (locker == null) { _keepLooping = value; return; }
                locker.EnterWriteLock();
                try
                {
                    _keepLooping = value;
                }
                finally
                {
                    locker.ExitWriteLock();
                }
            }
        }

        public string Name { get; set; }
        public int Interval { get; set; }

        private ReaderWriterLockSlim _locker = new ReaderWriterLockSlim();

        /// <summary>
        /// With 10 retries Process runs up to 11 times, with 10 waits of 500 ms, which is 5 s in
        /// all, before the 11th failure is rethrown.
        /// </summary>
        private int _maxRetryCycles = 10;
        private int _retryCycleDelay = 500;

        /// <summary>
        /// Returns when Process finishes without throwing. Exceptions that CanHandle rejects pass
        /// straight to the caller.
        /// </summary>
        private void ResilientProcess()
        {
            int attempts = 0;
            while (true)
            {
                try
                {
                    Process();
                    break;
                }
                catch (Exception ex) when (ex.CanHandle())
                {
                    attempts++;
                    if (attempts > _maxRetryCycles)
                    {
                        throw;
                    }

                    Logger.Warning(Name, "Error: " + ex.GetType().Name + " " + ex.Message + " - Will wait for " + _retryCycleDelay + "ms and then retry.", null);
                    Logger.Warning(Name, "StackTrace: " + ex.ToString(), null);
                    Thread.Sleep(_retryCycleDelay);
                    continue;
                }
            }
        }        
        /// <summary>
        /// Returns only after KeepLooping turns false or the thread is aborted. It blocks the
        /// calling thread until then.
        /// </summary>
        public void MainLoop()
        {            
            while (KeepLooping)
            {
                try
                {
                    Logger.Debug(Name, "Verificando fila...", null);

                    try
                    {
                        this.ResilientProcess();                        
                    }
                    catch (Exception ex) when (ex.CanHandle())
					{
                        Logger.Error(Name, String.Format("Erro durante processamento. GUID: {0}", Guid), ex, null);
                    }

                    // Checked again so that a stop requested during Process skips the wait.
                    if (!KeepLooping)
                    {
                        break;
                    }

                    if (!Server)
                    {
                        Logger.Debug(Name, string.Format("Thread task vai aguardar {0}ms...", PollingInterval), null);

                        // The wait rounds up to a whole 100 ms step: 250 gives three sleeps, or
                        // 300 ms. A value of 0 or less gives no wait. The flag is checked after
                        // each step, so a stop takes effect within about 100 ms.
                        int elapsed = 0;
                        while (KeepLooping && elapsed < PollingInterval)
                        {
                            elapsed += 100;
                            Thread.Sleep(100);
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    // Ends the loop instead of catching the abort and polling again.
                    KeepLooping = false;
                    break;
                }
                catch (Exception ex) when (ex.CanHandle())
				{                    
                    // Catches failures outside the inner handler, such as a logging error, and
                    // pauses 5 s so that a repeated fault does not spin the loop.
                    Logger.Warning(Name, ex.ToString(), null);
                    Thread.Sleep(5000);
                }                
            }
        }
        
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public bool Server { get; set; }

        public abstract bool Process();

        /// <summary>
        /// Clears the flag while the lock still exists, then sets _locker to null before disposing
        /// it. This leaves the property accessors on their lock-free path.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }
            KeepLooping = false;
            var locker = _locker;
            if (locker == null)
            {
                return;
            }
            _locker = null;
            locker.Dispose();
        }

    }
}
