/*
 * Carries one end time, given at construction and changeable afterwards.
 */
namespace XSightService.Model
{
    public class CollectionMsg
    {

        public long endTime { get; set; }
        public CollectionMsg(long endTime)
        {
            this.endTime = endTime;
        }

    }

}
