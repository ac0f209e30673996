using DataStore.Utils;
using XSightService.Interfaces;
using XSightService.Model;

namespace XSightService.Receivers
{
    public class CollectionReceiver : IEventReceiver<CollectionMsg>
    {
        private const string TAG = "CollectionReceiver";
        private readonly IReceiver iReceiver;

        public CollectionReceiver(IReceiver iReceiver)
        {
            this.iReceiver = iReceiver;
        }

        /// <summary>
        /// Passes collection requests straight to the receiver. A null message is dropped, since
        /// event payloads can still be null at run time.
        /// </summary>
        public void OnReceive(object? sender, CollectionMsg collectionMsg)
        {
            Log.D(TAG, "CollectionReceiver OnReceive");
            if (collectionMsg == null)
            {
                return;
            }
            this.iReceiver.OnCollectionReceive(collectionMsg);
        }
    }
}
