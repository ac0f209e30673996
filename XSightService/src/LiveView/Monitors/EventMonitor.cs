using System.Collections.Generic;
using DataStore.Utils;
using XSightService.LiveView.Interfaces;
using XSightService.LiveView.Models;
using XSightService.Managers;
using XSightService.Messengers.models;
using XSightService.LiveView.Monitors.EventMonitors;

namespace XSightService.LiveView.Monitors
{
    /// <summary>
    /// Push-based monitor: events reach the session through the EventBus subscription, so Collect
    /// has nothing to do.
    /// </summary>
    public class EventMonitor: BaseMonitor
    {
        private const string TAG = "EventMonitor";
        public const int TID = 10;
        public static readonly TopicIn TOPIC_IN = new TopicIn() {Id = TID};

        private readonly IEventMonitor batteryDropMonitor = new BatteryDropMonitor();
        private readonly IEventMonitor deviceDropMonitor = new DeviceDropMonitor();
        public override void Start(INotify session)
        {
            Log.D(TAG, $"Start");
            // EventReceiver uses this Session, so it must be set before the bus subscription is
            // added.
            Session = session;
            batteryDropMonitor.Start();
            deviceDropMonitor.Start();
            EventBus.LvEventsMsgReceiver += EventReceiver;
        }

        private void EventReceiver(object sender, LvEventMessage lvEvent)
        {
            Session.Notify(TID, lvEvent.msg);
        }

        public override void Collect(Dictionary<int, ILvSession>.ValueCollection sessions)
        {
        }

        public override void Stop()
        {
            batteryDropMonitor.Stop();
            deviceDropMonitor.Stop();
            // Unsubscribing stops events from reaching a session that has been stopped.
            EventBus.LvEventsMsgReceiver -= EventReceiver;
        }
    }
}
