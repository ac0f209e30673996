/*
 * A live view session that takes data per topic through INotify and receives start, stop, pause
 * and resume calls, with its controller passed in at start. Collection hooks are named for
 * pre-collect, standard, custom and post-collect steps. The session exposes its view identity,
 * start time, previous results, queued topic data, and its standard and custom topics keyed by
 * topic id.
 */
#pragma warning disable CS1591

using System.Collections.Generic;
using XSightService.LiveView.Models;

namespace XSightService.LiveView.Interfaces;

public interface ILvSession: INotify {
    void OnStart(ILvSessionController sessionController);
    void OnStop();
    void OnPause(string state);
    void OnResume(string state);
    void OnPreCollect();
    void CollectStdDispData();
    void CollectCustomData(bool displayTopicOnly);
    void OnPostCollect();
    void DoDispTopicsCollect();
    
    int GetViewId();
    string GetViewName();
    string GetViewStatus();
    long GetStartTime();
    Dictionary<int, Result> GetPrevValues();
    Dictionary<int, Queue<Result>> GetTopicsData();
    Dictionary<int, TopicIn> GetStandardTopics();
    Dictionary<int, TopicIn> GetCustomTopics();
    Dictionary<int, TopicIn>.KeyCollection GetStandardTopicIds();
    Dictionary<int, TopicIn>.KeyCollection GetCustomTopicIds();
}
