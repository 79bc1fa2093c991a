using System.Threading.Tasks;

public sealed class ExplicitEndPoint : ProxyEndPoint
{
    private bool isRunning;
    private bool isPaused;

    public ExplicitEndPoint(System.Net.IPAddress ipAddress, int port) : base(ipAddress, port)
    {
    }

    public event MulticastHandler<Command>? Sending;

    public event MulticastHandler<Command>? Sent;

    internal bool GetIsRunning()
    {
        return isRunning;
    }

    internal void SetIsRunning(bool value)
    {
        isRunning = value;
    }

    internal bool GetIsPaused()
    {
        return isPaused;
    }

    internal void SetIsPaused(bool value)
    {
        isPaused = value;
    }

    internal async Task SendAsync(SessionRefresher context, Command command, ErrorCallback? reporter)
    {
        // The event is awaited only when it has subscribers.
        if (Sending != null)
        {
            await RequestDispatcher.InvokeAsync<Command>(Sending, context, command, reporter);
        }
    }

    internal async Task SendWithNotifyAsync(SessionRefresher context, Command command, ErrorCallback? reporter, bool flag)
    {
        if (Sent != null)
        {
            // The flag is set on the command only when Sent has subscribers; with none, the
            // command is left unchanged.
            command.SetHttpsConnect(flag);
            await RequestDispatcher.InvokeAsync<Command>(Sent, context, command, reporter);
        }
    }
}
