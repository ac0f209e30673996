using System.Collections.Concurrent;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using XSightService.Controllers;
using XSightService.LiveView;
using XSightService.LiveView.Exceptions;
using XSightService.LiveView.Handler;
using XSightService.LiveView.Interfaces;
using XSightService.LiveView.Models;
using XSightService.LiveView.Messages;
using XSightService.LiveView.Utils;
using XSightService.Managers;
using XSightService.Messengers.Messages;
using XSightService.Model;
using XSightService.Utils;

namespace XSight.Tests;

[Collection("Database")]
public class LiveViewTests : IDisposable
{
    /// <summary>
    /// Each test gets its own file, since xUnit creates a new instance per test.
    /// </summary>
    private readonly string file = Path.GetTempFileName();
    private readonly Feeds feeds = new();

    public LiveViewTests() => File.WriteAllText(file, """{"a":42}""");

    public void Dispose()
    {
        // Sessions are stopped before the file they read is deleted.
        feeds.StopAll();
        File.Delete(file);
    }

    /// <summary>
    /// The controller's own LvSessionController, keeping each feed it would send to the server.
    /// </summary>
    private sealed class Feeds : ILvSessionController
    {
        /// <summary>
        /// Uses a real controller; only Send and the default topic data are replaced.
        /// </summary>
        private readonly LvSessionController controller = new(new XSightController());
        public readonly BlockingCollection<JObject> sent = new();
        public Dictionary<int, Queue<Result>> defaults = new();

        public Dictionary<int, ILvSession> GetSessions() => controller.GetSessions();
        public ILvSession GetSession(int sessionId) => controller.GetSession(sessionId);
        public void AddSession(int sessionId, LvSession session) => controller.AddSession(sessionId, session);
        public void RemoveSession(int sessionId) => controller.RemoveSession(sessionId);
        public Dictionary<int, Queue<Result>> GetDefaultTopicData() => defaults;
        public void ReInitSessionsStdMonitors() => controller.ReInitSessionsStdMonitors();
        public void ScheduleSessionCollect() => controller.ScheduleSessionCollect();
        public void Send(DeviceMuxMsg deviceMuxMsg) => sent.Add(JObject.Parse(deviceMuxMsg.payload));
        public void StopAll() => controller.StopLvSessions();

        /// <summary>
        /// The next feed of that mode (others before it are dropped), or of any mode when null.
        /// </summary>
        public JObject Next(string? mode)
        {
            // Each take waits up to 5 s; the TimeoutException carries the mode asked for.
            while (sent.TryTake(out var feed, 5000))
                if (mode == null || (string?)feed["mode"] == mode) return feed;
            throw new TimeoutException(mode);
        }
    }

    private string Topic(int id, string key, int frequency = 1000, int display = 1) =>
        $$"""{"tId":{{id}},"typ":"JSON","path":"{{file}}","key":"{{key}}","dtyp":1,"disp":{{display}},"fr":{{frequency}},"eFlg":1}""";

    private static string Start(int sessionId, params string[] topics) =>
        $$"""{"typ":"Start","sId":{{sessionId}},"state":"live","vId":9,"vName":"Lab","tlst":[{{string.Join(",", topics)}}]}""";

    private void Run(string json) => LvMessageHandler.DeserializePayload(json).Process(feeds);

    private static JArray? Values(JObject feed, int topicId) =>
        (JArray?)feed["devLst"]![0]!["tLst"]!.FirstOrDefault(t => (int)t["tId"]! == topicId)?["vlist"];

    private LvSession NewSession(string topics)
    {
        var session = new LvSession(JsonConvert.DeserializeObject<LvStart>($$"""{"sId":3,"state":"live","tlst":[{{topics}}]}""")!);
        session.OnStart(feeds);
        return session;
    }

    /// <summary>
    /// For example, Aged(7, 5) is a reading of 7 collected 5000 ms ago.
    /// </summary>
    private static Result Aged(object value, int seconds) =>
        new(value) { CollectTime = Util.GetCurrentTimeMillis - seconds * 1000L };

    [Fact]
    public void StartSendsRespThenNotifyOnChange_StartOfKnownSessionResumes_StopRemoves()
    {
        // A frequency of 1 makes the file change show up on the next collection.
        Run(Start(1, Topic(40, "a", frequency: 1)));
        var resp = feeds.Next("resp");
        Assert.Equal(("Feed", "0,disp,dev", 1), ((string)resp["typ"]!, (string)resp["style"]!, (int)resp["sId"]!));
        Assert.Equal(42, (int)Values(resp, 40)![0]["v"]!);

        File.WriteAllText(file, """{"a":43}""");
        JObject notify;
        // Earlier notifies may still carry 42, so they are skipped until 43 arrives.
        do notify = feeds.Next("notify"); while ((int?)Values(notify, 40)?[0]["v"] != 43);
        Assert.Equal("0,sdisp,dev", (string)notify["style"]!);

        // A Start for a known sId with no topic list resumes that session and replies with current
        // values, without adding a session.
        Run("""{"typ":"Start","sId":1,"state":"live"}""");
        Assert.Equal(43, (int)Values(feeds.Next("resp"), 40)![0]["v"]!);
        Assert.Single(feeds.GetSessions());

        Run("""{"typ":"Stop","sId":1}""");
        Assert.Empty(feeds.GetSessions());
    }

    [Fact]
    public void PauseHoldsFeedsUntilResume()
    {
        Run(Start(1, Topic(40, "a", frequency: 1)));
        feeds.Next("resp");
        Run("""{"typ":"Pause","sId":1,"state":"paused"}""");
        Assert.Equal("paused", feeds.GetSession(1).GetViewStatus());

        File.WriteAllText(file, """{"a":43}""");
        Run("""{"typ":"Resume","sId":1,"state":"live"}""");
        // Feeds before the resume reply must not show 43; the reply itself does.
        JObject feed;
        while ((string?)(feed = feeds.Next(null))["mode"] != "resp") Assert.NotEqual(43, (int?)Values(feed, 40)?[0]["v"]);
        Assert.Equal(43, (int)Values(feed, 40)![0]["v"]!);
    }

    [Fact]
    public void GetDeviceDetailsSendsEveryQueuedResult_SeededByTheDefaultMonitors()
    {
        // Topic 2 is not in the Start list, so its queued reading is never sent.
        feeds.defaults = new() { [1] = new Queue<Result>(new[] { Aged(7, 5) }), [2] = new Queue<Result>(new[] { Aged(8, 5) }) };
        Run(Start(1, Topic(40, "a"), """{"tId":1,"disp":0}"""));
        feeds.Next("resp");

        Run("""{"typ":"GetDeviceDetails","sId":1,"dId":"d","style":"0,all,dev"}""");
        var details = feeds.Next("resp");
        Assert.Equal("0,all,dev", (string)details["style"]!);
        Assert.Equal(42, (int)Values(details, 40)!.Single()["v"]!);
        // "t" is 5 for a reading aged 5 seconds.
        Assert.Equal((7, 5), ((int)Values(details, 1)![0]["v"]!, (int)Values(details, 1)![0]["t"]!));
        Assert.Null(Values(details, 2));
    }

    /// <summary>
    /// Rules: the first field is the time offset, or 0 when not a number. Only "disp" sets
    /// DisplayOnly. ToString returns the input unchanged.
    /// </summary>
    [Theory]
    [InlineData("-5,disp,dev", -5, true)]
    [InlineData("0,sdisp,dev", 0, false)]
    [InlineData("all,all,all", 0, false)]
    public void StyleParsing(string style, int time, bool displayOnly)
    {
        var parser = new StyleParser(style);
        Assert.Equal((time, displayOnly, style), (parser.Time, parser.DisplayOnly, parser.ToString()));
    }

    [Fact]
    public void GetTimeSliceSendsOneResultPerTopicByStyle()
    {
        Run(Start(1, Topic(40, "a"), Topic(41, "a", display: 0)));
        feeds.Next("resp");
        var topicsData = feeds.GetSession(1).GetTopicsData();
        // The readings are 10, 4 and 0 seconds old.
        topicsData[40] = new Queue<Result>(new[] { Aged(1, 10), Aged(2, 4), Aged(3, 0) });
        topicsData[41] = new Queue<Result>(new[] { Aged(4, 1) });

        // At -5 the newest reading not later than 5 s ago is chosen: value 1, not 2.
        Run("""{"typ":"GetTimeSlice","sId":1,"style":"-5,disp,dev"}""");
        var slice = feeds.Next("resp");
        Assert.Equal(1, (int)Values(slice, 40)!.Single()["v"]!);
        // Topic 41 has only a 1 s old reading, yet it still gets one entry, an error.
        Assert.Equal(LvError.ERROR_NOT_YET_COLLECTED, (int)Values(slice, 41)!.Single()["err"]!);

        Run("""{"typ":"GetTimeSlice","sId":1,"style":"0,disp,dev"}""");
        Assert.Equal(3, (int)Values(feeds.Next("resp"), 40)!.Single()["v"]!);
    }

    [Fact]
    public void SaveSessRepliesSaveSessFeedWithinDataStoreTime()
    {
        Run(Start(1, Topic(40, "a")));
        feeds.Next("resp");
        // The first reading is older than dataStoreTime seconds and is left out of the saved feed.
        feeds.GetSession(1).GetTopicsData()[40] = new Queue<Result>(new[] { Aged(1, LvSessionController.dataStoreTime + 5), Aged(2, 1) });

        Run("""{"typ":"SaveSess","sId":1,"sName":"snap","savId":3}""");
        var saved = feeds.Next("resp");
        Assert.Equal(("SaveSessFeed", 3, "all,all,dev"), ((string)saved["typ"]!, (int)saved["savId"]!, (string)saved["style"]!));
        Assert.Equal(2, (int)Values(saved, 40)!.Single()["v"]!);
    }

    [Fact]
    public void BuildTableRepliesBuildTableFeedOfPreviousValues()
    {
        Run(Start(1, Topic(40, "a")));
        feeds.Next("resp");

        Run("""{"typ":"BuildTable","sId":1}""");
        var table = feeds.Next("resp");
        Assert.Equal(("BuildTableFeed", "0,all,dev"), ((string)table["typ"]!, (string)table["style"]!));
        Assert.Equal(42, (int)Values(table, 40)!.Single()["v"]!);
    }

    [Fact]
    public void GetDeviceFlagShowsAToastAndSendsNothing()
    {
        Run("""{"typ":"GetDeviceFlag","sId":1,"dId":"d","flgInfo":{"fId":"9","fIdx":"0","fLst":{"t":0,"v":"Flat tire"}}}""");
        Assert.Empty(feeds.sent);
    }

    [Fact]
    public void MalformedCommandTakesTheParseOrTypeErrorPath()
    {
        // Bad JSON and an unknown type fail differently; through DeviceMuxMsg.Process the same bad
        // payload does not throw.
        Assert.Throws<LvJsonParseError>(() => LvMessageHandler.DeserializePayload("hello world"));
        Assert.Throws<LvMessageTypeError>(() => LvMessageHandler.DeserializePayload("""{"typ":"Nope"}"""));
        new DeviceMuxMsg { messageType = DeviceMuxMsg.LV_MSG_TYPE, payload = "hello world" }.Process();
    }

    [Fact]
    public void SessionsAreListedAndStopOnDisconnectAndOnSleep()
    {
        using var server = new XasServer();
        var controller = server.StartAgent();
        try
        {
            void StartSession() => new DeviceMuxMsg { messageType = DeviceMuxMsg.LV_MSG_TYPE, payload = Start(2, Topic(40, "a")) }.Process();
            StartSession();
            var details = controller.GetLvUiMsg().sessionsDetails.Single();
            // Lists the view name and vId, the status, and 0 standard and 1 custom topic.
            Assert.Equal(("Lab", 9, "Live", 0, 1), (details.Name, details.Id, details.Status, details.StdTopics, details.CustomTopics));

            // Losing the connection stops every session, as OnSleep does below.
            EventBus.Post(new CommStatusMsg(false, false));
            Assert.Empty(controller.GetLvUiMsg().sessionsDetails);

            StartSession();
            controller.OnSleep();
            Assert.Empty(controller.GetLvUiMsg().sessionsDetails);
        }
        finally
        {
            controller.Stop();
        }
    }

    [Fact]
    public void ReadingIsKeptOnlyWhenDueAndSignificant()
    {
        var session = NewSession("""{"tId":7,"sc":5},{"tId":1,"fr":60},{"tId":5},{"tId":40,"typ":"JSON","path":"p","key":"a"}""");
        // With sc 5, 72 is dropped (2 from 70) and 76 kept (6). A repeated error, a repeated
        // string, and a reading inside the 60 s frequency are dropped.
        foreach (var (topic, value) in new (int, object)[]
                 {
                     (7, 70), (7, 72), (7, 76), (7, new LvError(2)), (7, new LvError(2)),
                     (1, 10), (1, 90), (5, "a"), (5, "a"), (5, "b"), (40, new LvError(5))
                 })
            session.Notify(topic, value);
        // A reading a few ms short of the frequency after the last one is due.
        session.GetPrevValues()[1] = new Result(10) { CollectTime = Util.GetCurrentTimeMillis - 59990 };
        session.Notify(1, 90);

        var data = session.GetTopicsData();
        Assert.Equal(new object?[] { 70L, 76L, null }, data[7].Select(r => r.Value == null ? null : (object)Convert.ToInt64(r.Value)));
        Assert.Equal(2, data[7].Last().Error);
        Assert.Equal(new object[] { 10, 90 }, data[1].Select(r => r.Value));
        Assert.Equal(new object[] { "a", "b" }, data[5].Select(r => r.Value));
        Assert.Null(data[40].Single().Error);
    }

    [Fact]
    public void LeavingTheFenceSendsAnEmptyNotifyAndPausesUntilReentry()
    {
        // The event topic 10 may be asked for too.
        var session = NewSession("""{"tId":0,"disp":1,"loc":[44000000,-80000000,43000000,-79000000]},{"tId":10}""");
        void Collect(string location)
        {
            // A collection cycle is OnPreCollect, then Notify, then OnPostCollect.
            session.OnPreCollect();
            session.Notify(0, location);
            session.OnPostCollect();
        }

        Collect("43.5,-79.5");
        Assert.Equal("43.5,-79.5", (string)Values(feeds.Next("resp"), 0)!.Single()["v"]!);

        Collect("45,-79.5");
        // Leaving the fence sends one notify with no values, then nothing until reentry.
        Assert.Empty(Values(feeds.Next("notify"), 0)!);
        Assert.Empty(feeds.sent);

        Collect("43.6,-79.4");
        Assert.Equal("43.6,-79.4", (string)Values(feeds.Next("notify"), 0)!.Single()["v"]!);

        // Stopping the location source before it was set up clears it all the same.
        var locationApi = LocationMonitorApi.instance;
        locationApi.Stop();
        // Stop replaces the singleton.
        Assert.NotSame(locationApi, LocationMonitorApi.instance);
    }

    [Fact]
    public void JsonTopicGivesItsValueOrAnErrorCode()
    {
        File.WriteAllText(file, """{"a":42,"f":"4.2"}""");
        var malformed = Path.GetTempFileName();
        File.WriteAllText(malformed, """{"a":""");
        var session = NewSession(string.Join(",", Topic(40, "a"), Topic(41, "missing"), Topic(42, "f"), Topic(43, "$.["),
            Topic(44, "a").Replace(file, malformed), Topic(45, "a").Replace(file, "/absent.json")));
        session.CollectCustomData(false);
        File.Delete(malformed);

        var data = session.GetTopicsData();
        Assert.Equal(42L, data[40].Single().Value);
        // Error codes: missing key 5, a string where a number is expected 9, a bad path or a
        // malformed file 7, an absent file 6.
        Assert.Equal(new object[] { 5, 9, 7, 7, 6 }, new[] { 41, 42, 43, 44, 45 }.Select(id => data[id].Single().Error!));
    }

    [Fact]
    public void PurgeDropsReadingsOlderThanDataStoreTime()
    {
        var session = NewSession("""{"tId":7,"disp":1}""");
        // After one cycle the reading older than dataStoreTime is purged and only 60 remains.
        session.GetTopicsData()[7] = new Queue<Result>(new[] { Aged(50, LvSessionController.dataStoreTime + 1) });
        session.OnPreCollect();
        session.Notify(7, 60);
        session.OnPostCollect();

        Assert.Equal(new object[] { 60 }, session.GetTopicsData()[7].Select(r => r.Value));
    }
}
