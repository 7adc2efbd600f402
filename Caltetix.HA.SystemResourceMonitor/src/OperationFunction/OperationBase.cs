/*
 * Runs an operation's Execute on the thread pool and keeps any exception it raises in Exception,
 * which stays null on success; callers poll IsCompleted or wait with a timeout and then read it.
 * InvokeAsync must be called before WaitAsync, which otherwise has no task, and CancelAsync only
 * signals the token that Execute checks.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Caltetix.HA.SystemResourceMonitor.OperationFunction
{
    /// <summary>
    /// 収集
    /// </summary>
    public interface ICollect
    {
        void InvokeAsync();

        void WaitAsync(int millisecondsTimeout);

        bool IsCompleted { get; }

        void CancelAsync();

        Exception Exception { get; }
    }

    /// <summary>
    /// ディスク容量の収集
    /// </summary>
    public interface IDiskCollect : ICollect
    {
    }

    /// <summary>
    /// 処理の共通部分: タスクで実行し、投げられた例外を Exception に持つ（成功時は null）
    /// </summary>
    public abstract class OperationBase : ICollect
    {
        private readonly CancellationTokenSource cancel = new CancellationTokenSource();

        private Task task;

        public Exception Exception { get; private set; }

        public bool IsCompleted => task != null && task.IsCompleted;

        public void InvokeAsync()
        {
            task = Task.Run(() =>
            {
                try
                {
                    Execute(cancel.Token);
                }
                catch (Exception ex)
                {
                    Exception = ex;
                }
            });
        }

        public void WaitAsync(int millisecondsTimeout)
        {
            // Returns when the timeout passes even if the task still runs; the result of Wait is
            // discarded, so check IsCompleted.
            task.Wait(millisecondsTimeout);
        }

        public void CancelAsync()
        {
            cancel.Cancel();
        }

        protected abstract void Execute(CancellationToken token);
    }
}
