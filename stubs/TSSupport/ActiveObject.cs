// Stand-in for the maker's threading support library (TSSupport.ActiveObject), which can't be had
// here: written for this project from its callers. Work handed to DoAsync runs later, in order,
// on the thread that made the object, when that thread pumps its window messages.
using System;
using System.Windows.Forms;

namespace TSSupport.ActiveObject
{
    public delegate void TVoidFunc();

    public abstract class ActiveObject : IDisposable
    {
        public abstract void DoAsync(TVoidFunc _func);

        public abstract void Dispose();
    }

    public class ActiveObjectOnWindowMessages : ActiveObject
    {
        private readonly Control m_window = new Control();
        private volatile bool m_disposed;

        /// <summary>
        /// _create_now makes the message window at once, so the thread calling the constructor
        /// is the one that runs the work.
        /// </summary>
        public ActiveObjectOnWindowMessages(bool _create_now)
        {
            if (_create_now)
                CreateWindow();
        }

        public override void DoAsync(TVoidFunc _func)
        {
            if (m_disposed)
                return;
            if (!m_window.IsHandleCreated)
                CreateWindow();
            m_window.BeginInvoke(new MethodInvoker(() =>
            {
                if (!m_disposed)
                    _func();
            }));
        }

        private void CreateWindow()
        {
            // Reading Handle makes the window on this thread.
            IntPtr handle = m_window.Handle;
        }

        /// <summary>
        /// Work still queued is dropped.
        /// </summary>
        public override void Dispose()
        {
            m_disposed = true;
        }
    }
}
