/*
 * The start: the sign-in dialog first; after a successful sign-in the start-up popup from the
 * server's popup fields. Shutdown is explicit until then, so closing the dialog does not end the
 * program before this decides; afterwards it ends with its last window.
 */
using System.Windows;

namespace MocraEngine;

public partial class App : Application
{
    private async void OnStartup(object sender, StartupEventArgs e)
    {
        if (new LoginWindow().ShowDialog() != true) { Shutdown(); return; }
        LoginPopup.MaybeShow(null!, await Api.GetAsync("popup.php"));
        if (Windows.Count == 0) Shutdown();
        else ShutdownMode = ShutdownMode.OnLastWindowClose;
    }
}
