using System.Threading.Tasks;

public sealed class SendNotifier : NotifierBase
{
    private bool isRunning;
    private bool isPaused;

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
            await RequestDispatcher.aehl<Command>(Sending, context, command, reporter);
        }
    }

    internal async Task SendWithNotifyAsync(SessionRefresher context, Command command, ErrorCallback? reporter, bool flag)
    {
        if (Sent != null)
        {
            // The flag is set on the command only when Sent has subscribers; with none, the
            // command is left unchanged.
            command.wti(flag);
            await RequestDispatcher.aehl<Command>(Sent, context, command, reporter);
        }
    }
}
