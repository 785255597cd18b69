using System.ComponentModel;
using System.Threading;

namespace SPAInternal
{
    /// <summary>
    /// A BackgroundWorker that can also be stopped at once. A run that ends with cancellation
    /// pending completes as Cancelled.
    /// </summary>
    public class BackgroundWorkerEx : BackgroundWorker
    {
        private Thread workerThread;

        protected override void OnDoWork(DoWorkEventArgs e)
        {
            workerThread = Thread.CurrentThread;
            try
            {
                base.OnDoWork(e);
            }
            catch (ThreadAbortException)
            {
                e.Cancel = true;
                Thread.ResetAbort();
            }
            finally
            {
                workerThread = null;
            }
            if (CancellationPending)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Asks the work to stop and aborts the thread running it.
        /// </summary>
        public void StopImmediately()
        {
            CancelAsync();
            Thread thread = workerThread;
            if (thread != null)
            {
                thread.Abort();
            }
        }
    }
}
