/*
 * Formats a PrintHostCfg as a one-line "{ Name: value; ... }" string for logs or messages, and
 * returns null for a null config instead of throwing.
 */
using Briraria.Platform.Settings.PrintService;

namespace Briraria.Platform.PrintService.Extensions;

public static class PrintHostCfgExtensions
{
    public static string TryGetString(this PrintHostCfg cfg)
    {
        if (cfg is null)
            return null;
        
        // When Smb is null, the ?. access leaves the InstanceId and Directory values empty, but
        // their names are still printed because nameof needs no instance.
        return $"{{ "
               + $"{nameof(cfg.TaskPoolSize)}: {cfg.TaskPoolSize}; "
               + $"{nameof(cfg.PrintTaskTimeoutSeconds)}: {cfg.PrintTaskTimeoutSeconds}; "
               + $"{nameof(cfg.PrintTaskQueueWaitingTimeoutMilliseconds)}: {cfg.PrintTaskQueueWaitingTimeoutMilliseconds}; "
               + $"{nameof(cfg.Smb.InstanceId)}: {cfg.Smb?.InstanceId}; "
               + $"{nameof(cfg.Smb.Directory)}: {cfg.Smb?.Directory}; "
               + $"{nameof(cfg.PrintJobLifespanMinutes)}: {cfg.PrintJobLifespanMinutes}; "
               + $"}}";
    }
}
