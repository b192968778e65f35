using System;
using System.Threading;

using BrideRo.Classes;


namespace BrideRo
{
    public class 
    TELROLIAThreadState
    {
        public bool isCompleted;        
    }
    
    public class TELROLIAThread : IDisposable
    {
        protected TELROLIAWrapper m_telroliaWrapper;
        protected TELROLIAResult m_telroliaResult;

        public Action m_toDoBeforeJob;
        public Action m_toDoAfterJob;

        public TELROLIAThreadState m_threadStatus;

        public TELROLIAThreadState ThreadStatus
        {
            get { return m_threadStatus; }
        }

        public ThreadPriority m_defaultPriority = ThreadPriority.Highest;

        public TELROLIAThread()
        {
            m_threadStatus = new TELROLIAThreadState();
            m_telroliaWrapper = null;
            m_telroliaResult = null;
        }

        public virtual void SetWrapper(TELROLIAWrapper telroliaWrapper)
        {
            m_telroliaWrapper = telroliaWrapper;
        }

        public virtual TELROLIAResult GetResult()
        {
            return m_telroliaResult;
        }

        public virtual void Process()
        {
            StartProcessing();
            ThreadStart threadStart = new ThreadStart(DoingProcess);
            Thread thread = new Thread(threadStart)
            {
                Priority = m_defaultPriority,
                Name = "TELROLIAThread",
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
                m_telroliaResult = new TELROLIAResult();
                m_telroliaResult.success = false;
                m_telroliaResult.message = ex.Message;
            }
            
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
            if (m_telroliaWrapper != null)
            {
                TELROLIAResult telroliaResult = null;
                if (m_telroliaWrapper.PerformTest(ref telroliaResult) != 0)
                    throw new Exception("Errore durante il test del PAT");
                m_telroliaResult = telroliaResult;
            }
        }

        public void
        Dispose()
        {
        }

    }



}
