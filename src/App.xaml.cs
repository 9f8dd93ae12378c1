using System;
using System.Windows;
using VSafe_Agent.Classes;
using VSafe_Agent.Classes.IPC;
using VSafe_Agent.Windows;

namespace VSafe_Agent
{
    public partial class App : Application
    {
        private async void Application_Startup(object sender, StartupEventArgs e)
        {
            await Config.ConfiguraAPI();
            await IpcClient.Instance.ConnectAsync();

            Window janela = Array.IndexOf(e.Args, "--ambiente") >= 0
                ? new EnvironmentSelectorWindow()
                : new AgentSettingsWindow();
            janela.ShowDialog();
            Shutdown();
        }
    }
}
