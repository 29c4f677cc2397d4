/// <summary>
/// Request shapes imported from client JSON: every request carries method and appKey, and the
/// server imports the text again as a subclass once the method is known.
/// </summary>
public class BaseClientRequest
{
    public enum Methods
    {
        Invalid = 0,
        Identify,
        SendAppInfo,
        CompleteTask,
        GetTask
    }
    public Methods method;
    public string appKey;
    public BaseClientRequest()
    {
        // A request without a method keeps Invalid and is answered UnknownMethod.
        method = Methods.Invalid;
        appKey = "";
    }
}

public class AppInfoRequest : BaseClientRequest
{
    public string appName;
    public Task[] tasks;
    public AppInfoRequest()
    {
        this.appName = "";
        this.tasks = new Task[0];
    }
}

public class AchievementRequest : BaseClientRequest
{
    public string taskName;
    public AchievementRequest()
    {
        taskName = "";
    }
}
