/*
 * Queue contract for later delivery: Post adds a plain message, and StartTransfer begins sending.
 * PostAndNotify also names a handler type T, which is told by id and tag whether the transfer
 * succeeded.
 */
using System.Threading.Tasks;

namespace ServiceDefinitions.Server
{
    public interface IDelayedTransferQueue
    {
        Task Post(string message);

        Task PostAndNotify<T>(int id, string message, string tag = null)
            where T: IDelayedTransferNotificationHandler;

        void StartTransfer();
    }

    public interface IDelayedTransferNotificationHandler
    {
        void OnTransferComplete(int id, string tag, bool success);
    }
}
