/// <summary>
/// Reply bodies sent as JSON: ServerResponse reports Ok or NeedInfo, which asks for app info, and
/// ErrorResponse carries one error code.
/// </summary>
public class ServerResponse
{
    public enum StatusTypes
    {
        Ok = 0,
        NeedInfo = 1
    }
    public StatusTypes status;
    public ServerResponse()
    {
        status = StatusTypes.Ok;
    }
    public ServerResponse(StatusTypes status)
    {
        this.status = status;
    }
}

public class ErrorResponse
{
    public enum ErrorTypes
    {
        /// <summary>
        /// Comes only from the parameterless constructor; every error the server sends has a
        /// specific code.
        /// </summary>
        None = 0,
        BadRequestFormat = 1,
        UnknownMethod = 2,
        InvalidAppKey = 3,
        InvalidTaskName = 4
    }
    public ErrorTypes error;
    public ErrorResponse()
    {
        this.error = ErrorTypes.None;
    }
    public ErrorResponse(ErrorTypes e)
    {
        this.error = e;
    }
}
