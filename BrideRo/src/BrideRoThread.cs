/*
 * Runs a wrapper test on a background thread and reports completion through a shared flag. Process
 * clears the flag, then starts a thread that calls the before hook, the wrapper job and the after
 * hook in that order, turns any exception into a failed result, and finally sets the flag. Callers
 * poll ThreadStatus.isCompleted and then read GetResult.
 */
using System;
using System.Threading;

using BrideRo.Classes;


namespace BrideRo
{
    public class 
    ICQThreadState
    {
        /// <summary>
        /// Volatile so that a thread polling this flag sees the write made by the worker thread.
        /// </summary>
        public volatile bool isCompleted;        
    }
    
    public class ICQThread : IDisposable
    {
        protected ICQWrapper m_icqWrapper;
        protected ICQResult m_icqResult;

        public Action m_toDoBeforeJob;
        public Action m_toDoAfterJob;

        public ICQThreadState m_threadStatus;

        public ICQThreadState ThreadStatus
        {
            get { return m_threadStatus; }
        }

        public ThreadPriority m_defaultPriority = ThreadPriority.Highest;

        public ICQThread()
        {
            m_threadStatus = new ICQThreadState();
            m_icqWrapper = null;
            m_icqResult = null;
        }

        public virtual void SetWrapper(ICQWrapper icqWrapper)
        {
            m_icqWrapper = icqWrapper;
        }

        public virtual ICQResult GetResult()
        {
            return m_icqResult;
        }

        public virtual void Process()
        {
            // The flag is cleared before the thread starts, so a poller cannot read a true value
            // left over from an earlier run.
            StartProcessing();
            ThreadStart threadStart = new ThreadStart(DoingProcess);
            // The worker copies the caller's cultures so that any formatting done in the job
            // matches the starting thread.
            Thread thread = new Thread(threadStart)
            {
                Priority = m_defaultPriority,
                Name = "ICQThread",
                CurrentCulture = Thread.CurrentThread.CurrentCulture,
                CurrentUICulture = Thread.CurrentThread.CurrentUICulture,
            };
            thread.Start();
        }

        protected virtual void DoingProcess()
        {   
            try
            {
                DoThisBeforeJob();
                DoThisJob();
                DoThisAfterJob();
            }
            catch (Exception ex)
            {
                // Any exception from the hooks or the job replaces whatever result was already
                // stored with a new failed result carrying only the exception message.
                m_icqResult = new ICQResult();
                m_icqResult.success = false;
                m_icqResult.message = ex.Message;
            }
            
            // Reached after both the normal and the exception path, so completion is signalled
            // even when the job fails.
            StopProcessing();
        }

        protected virtual void StartProcessing()
        {
            m_threadStatus.isCompleted = false;
        }

        protected virtual void StopProcessing()
        {
            m_threadStatus.isCompleted = true;
        }

        public virtual void DoThisBeforeJob()
        {
            if (m_toDoBeforeJob != null)
                m_toDoBeforeJob();
        }

        public virtual void DoThisAfterJob()
        {
            if (m_toDoAfterJob != null)
                m_toDoAfterJob();
        }

        public virtual void DoThisJob()
        {
            // With no wrapper set the job does nothing and the stored result keeps its previous
            // value, which is null on a new instance.
            if (m_icqWrapper != null)
            {
                ICQResult icqResult = null;
                // Any nonzero return from PerformTest counts as failure; the thrown exception is
                // caught in DoingProcess, so its message becomes the failed result's message.
                if (m_icqWrapper.PerformTest(ref icqResult) != 0)
                    throw new Exception("Errore durante il test del PAT");
                m_icqResult = icqResult;
            }
        }

        public void
        Dispose()
        {
        }

    }



}
