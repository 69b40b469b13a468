/*
 * Reports update failures to the performance-monitoring service. That service is not here, so a
 * report is written to the log with its code.
 */
public class UpdateAPMSender
{
    public static void Send(int code, string message)
    {
        BaseLogger.Warning("APM {0}: {1}", code, message);
    }
}
