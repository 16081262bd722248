/*
 * Resolves the storage directory for an SMB config and makes sure it exists. On Windows the
 * directory sits under cfg.StoragePath; on other systems it sits under the mount folder
 * baseVarDirPath/MountName. Each failure goes through the optional exceptionFactory before it is
 * thrown, so callers can wrap it in their own exception type.
 */
using Briraria.Platform.Settings.Abstractions;
using System;
using System.Runtime.InteropServices;
using System.IO;
using Microsoft.Extensions.Configuration;

namespace Briraria.Platform.PrintService.Extensions;

public static class SmbCfgExtensions
{
    public static string BuildStoragePathString(this SmbCfg cfg, string dir, string baseVarDirPath = null, Func<Exception, Exception> exceptionFactory = null)
    {
        // If exceptionFactory is null or returns null, the original exception is thrown unchanged.
        Exception ThrowWithWrap(Exception ex) => exceptionFactory?.Invoke(ex) ?? ex;

        if (cfg is null)
            throw ThrowWithWrap(new ArgumentNullException(nameof(cfg)));
        
        if (string.IsNullOrWhiteSpace(dir))
            throw ThrowWithWrap(new ArgumentNullException(nameof(dir)));

        string result;

        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            if (!Directory.Exists(cfg.StoragePath))
                throw ThrowWithWrap(new DirectoryNotFoundException(cfg.StoragePath));
            
            result = Path.Combine(cfg.StoragePath, dir);
        }
        else
        {
            // baseVarDirPath is required only on non-Windows systems.
            if (string.IsNullOrWhiteSpace(baseVarDirPath))
                throw ThrowWithWrap(new ArgumentNullException(nameof(baseVarDirPath)));
            
            var mntDirPath = Path.Combine(baseVarDirPath, cfg.MountName);
            
            // Монтируемый дистрибутивом модуля памяти каталог доступен
            if (!Directory.Exists(mntDirPath))
                throw ThrowWithWrap(new DirectoryNotFoundException(mntDirPath));
            
            // Example: baseVarDirPath "/var", MountName "smb" and dir "jobs" give "/var/smb/jobs";
            // only "/var/smb" must already exist.
            result = Path.Combine(baseVarDirPath, cfg.MountName, dir);
        }
        
        // CreateDirectory also succeeds when the directory already exists, so repeated calls with
        // the same arguments return the same path.
        Directory.CreateDirectory(result);
        return result;
    }
}
