/*
 * Reads and rewrites the per-user Path environment variable: it adds a directory that exists on
 * disk, removes matching entries, checks membership and returns the raw value. Segments are split
 * on the platform path separator with empty ones dropped, and are compared after trimming and
 * ignoring case. Add, remove and contains catch any exception, log it through Serilog and return
 * false. BroadcastEnvironmentChange is separate and is not called by the other methods, so callers
 * send the "Environment" broadcast themselves after a change.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using Serilog;

public static partial class PathEnvironment
{
    /// <summary>
    /// 添加目录到用户Path环境变量
    /// </summary>
    /// <param name="path">要添加的路径</param>
    /// <returns>操作是否成功</returns>
    public static bool AddToPath(string path)
    {
        try
        {
            // Only an existing directory can be added, while RemoveFromPath has no such check, so
            // entries for deleted folders can still be removed.
            if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
            {
                Log.Warning("尝试添加的路径为空或不存在: " + path);
                return false;
            }

            // The User target reads the stored per-user value rather than this process's merged
            // Path; an unset variable comes back as null and is treated as empty.
            var currentPath = Environment.GetEnvironmentVariable("Path", EnvironmentVariableTarget.User) ?? string.Empty;
            var pathSegments = currentPath.Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries);

            // For example, with Path "C:\a;C:\Tools " and path "c:\tools", trimming and
            // case-insensitive matching find the entry, so nothing is written. "C:\Tools\" and
            // "C:\Tools" still count as different entries.
            for (var i = 0; i < pathSegments.Length; i++)
                if (string.Equals(pathSegments[i].Trim(), path.Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    Log.Information("路径已存在于用户Path环境变量中: " + path);
                    return true;
                }

            // The original string is appended to without rebuilding it, so existing empty segments
            // stay: "C:\a;" plus "D:\b" gives "C:\a;;D:\b".
            var newPath =
                !string.IsNullOrEmpty(currentPath)
                    ? currentPath + Path.PathSeparator + path
                    : path;

            // Writing to the User target changes the stored value, not the Path of the current
            // process.
            Environment.SetEnvironmentVariable("Path", newPath, EnvironmentVariableTarget.User);
            Log.Information("已成功将路径添加到用户Path环境变量: " + path);
            return true;
        }
        catch (Exception ex)
        {
            Log.Error("添加路径到用户Path环境变量时出错: " + ex.Message);
            return false;
        }
    }

    /// <summary>
    /// 从用户Path环境变量中删除目录
    /// </summary>
    /// <param name="path">要删除的路径</param>
    /// <returns>操作是否成功</returns>
    public static bool RemoveFromPath(string path)
    {
        try
        {
            if (string.IsNullOrEmpty(path))
            {
                Log.Warning("尝试移除的路径为空");
                return false;
            }

            var currentPath = Environment.GetEnvironmentVariable("Path", EnvironmentVariableTarget.User) ?? string.Empty;

            if (string.IsNullOrEmpty(currentPath))
            {
                Log.Information("用户Path环境变量为空，无需移除");
                return true;
            }

            var segments = currentPath.Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries);
            // Every matching segment is dropped, not just the first. Rejoining also removes empty
            // segments, so "a;;b" becomes "a;b", but only when something was actually removed.
            var newSegments = segments
                .Where(segment => !string.Equals(segment.Trim(), path.Trim(), StringComparison.OrdinalIgnoreCase))
                .ToList();

            // A shorter list means at least one match, so the variable is written only then. A
            // path that was never present still returns true.
            if (segments.Length != newSegments.Count)
            {
                var newPath = string.Join(Path.PathSeparator.ToString(), newSegments);
                Environment.SetEnvironmentVariable("Path", newPath, EnvironmentVariableTarget.User);
                Log.Information("已从用户Path环境变量中移除路径: " + path);
            }
            else
            {
                Log.Information("路径不存在于用户Path环境变量中: " + path);
            }

            return true;
        }
        catch (Exception ex)
        {
            Log.Error("从用户Path环境变量中移除路径时出错: " + ex.Message);
            return false;
        }
    }

    /// <summary>
    /// 检查目录是否已在用户Path环境变量中
    /// </summary>
    /// <param name="path">要检查的路径</param>
    /// <returns>如果路径已在Path中返回true，否则返回false</returns>
    public static bool ContainsInPath(string path)
    {
        try
        {
            // An empty argument or an empty user Path both give false without logging.
            if (string.IsNullOrEmpty(path)) return false;

            var currentPath = Environment.GetEnvironmentVariable("Path", EnvironmentVariableTarget.User) ?? string.Empty;

            if (string.IsNullOrEmpty(currentPath)) return false;

            var segments = currentPath.Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries);
            return segments.Any(segment => string.Equals(segment.Trim(), path.Trim(), StringComparison.OrdinalIgnoreCase));
        }
        catch (Exception ex)
        {
            Log.Error("检查路径是否在用户Path环境变量中时出错: " + ex.Message);
            return false;
        }
    }

    /// <summary>
    /// 获取当前的用户Path环境变量
    /// </summary>
    /// <returns>用户Path环境变量的值</returns>
    public static string GetPathVariable()
    {
        var currentPath = Environment.GetEnvironmentVariable("Path", EnvironmentVariableTarget.User) ?? string.Empty;
        return currentPath;
    }

    /// <summary>
    /// 刷新环境变量，通知系统Path已更改
    /// </summary>
    public static void BroadcastEnvironmentChange()
    {
        try
        {
            // The native call reports failure through its return value, which is discarded here.
            // The success message is logged whenever the call returns, and the catch only sees
            // errors raised while making the call. The timeout is 5000 ms, and the abort-if-hung
            // flag keeps a stalled receiver from holding the call for that long.
            SendMessageTimeout(new IntPtr(0xffff), 0x1A, IntPtr.Zero, "Environment", SendMessageTimeoutFlags.SMTO_ABORTIFHUNG, 5000, out _);
            Log.Information("已发送环境变量刷新通知");
        }
        catch (Exception ex)
        {
            Log.Warning("发送环境变量刷新通知失败: " + ex.Message);
        }
    }

    // 发送环境变量刷新通知需要的Windows API
    [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]
    private static extern IntPtr SendMessageTimeout(IntPtr hWnd, uint Msg, IntPtr wParam, string lParam,
        SendMessageTimeoutFlags fuFlags, uint uTimeout, out IntPtr lpdwResult);
}
