using System.Windows.Threading;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

[assembly: BootstrapperApplication(typeof(CustomUI.CustomBootstrapperApplication))]

namespace CustomUI
{
    /// <summary>
    /// The class Burn loads and calls: it shows MainWindow and runs its dispatcher until shutdown.
    /// </summary>
    public class CustomBootstrapperApplication : BootstrapperApplication
    {
        public static Dispatcher BootstrapperDispatcher { get; private set; }

        protected override void Run()
        {
            BootstrapperDispatcher = Dispatcher.CurrentDispatcher;
            MainWindow window = new MainWindow(this);
            this.Engine.Detect();
            window.Show();
            Dispatcher.Run();
            this.Engine.Quit(0);
        }
    }
}
