/*
 * The per-user data folder: the language choice, the saved session, the remembered email and the
 * error log are kept there.
 */
using System;
using System.IO;

namespace MocraEngine;

public static class AppPaths
{
    public static string DataDir =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MocraEngine");
}
