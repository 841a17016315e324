/*
 * Appends dated error lines to error.log in the data folder. Called from catch blocks, so it never
 * throws.
 */
using System;
using System.IO;

namespace MocraEngine;

public static class AppLog
{
    public static void Error(string where, Exception ex)
    {
        try
        {
            Directory.CreateDirectory(AppPaths.DataDir);
            File.AppendAllText(Path.Combine(AppPaths.DataDir, "error.log"),
                $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} [{where}] {ex}{Environment.NewLine}");
        }
        catch { }
    }
}
