/// <summary>
/// Called with the server's answer to a request.
/// </summary>
public delegate void RequestFinishedDelegate(ServerResponse response);
