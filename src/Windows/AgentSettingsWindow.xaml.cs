/*
 * Shows and edits the agent's network settings alongside the Windows service status. Those
 * settings cover a direct or proxy connection, proxy host, port and credentials, local bypass, the
 * cloud environment and start-with-OS. The constructor copies the shared NetworkSettings instance
 * and EnvironmentConfig into the controls, and the change handlers only toggle panel enablement
 * and opacity. Testing a connection copies the form into a fresh NetworkSettings and tests the URL
 * for the environment selected in the window. Save copies the same fields into the shared
 * instance, persists it, and persists the environment only when it differs, while service status
 * is read through ServiceManager on load and after a restart.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using VSafe_Agent.Classes;
using VSafe_Agent.Classes.Service;

namespace VSafe_Agent.Windows
{
    public partial class AgentSettingsWindow : Window
    {
        /// <summary>
        /// InitializeComponent must run first so the named controls exist before
        /// CarregarConfiguracoes writes into them.
        /// </summary>
        public AgentSettingsWindow()
        {
            InitializeComponent();
            CarregarConfiguracoes();
        }

        private void Header_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // DragMove is called only while the left button is still pressed, because WPF's
            // DragMove throws InvalidOperationException otherwise.
            if (e.ButtonState == System.Windows.Input.MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Fills the form from saved state. Any exception is logged and swallowed, so controls set
        /// before the failure keep their values, the rest stay as the XAML left them, and the
        /// window still opens.
        /// </summary>
        private void CarregarConfiguracoes()
        {
            try
            {
                var settings = NetworkSettings.Instance;

                // Modo de Conexão
                if (settings.UseProxy)
                {
                    // Panel enablement and opacity are set here directly, because
                    // ProxyMode_Changed ignores events raised before the window has loaded.
                    rbUseProxy.IsChecked = true;
                    pnlProxyDetails.IsEnabled = true;
                    pnlProxyDetails.Opacity = 1.0;
                }
                else
                {
                    rbDirectConnection.IsChecked = true;
                    pnlProxyDetails.IsEnabled = false;
                    pnlProxyDetails.Opacity = 0.5;
                }

                // Preencher campos de detalhes
                txtProxyHost.Text = settings.ProxyHost;
                // A saved port of zero or less displays as 8080, the same default the test and
                // save paths fall back to; e.g. ProxyPort 0 shows "8080" while 3128 shows "3128".
                txtProxyPort.Text = settings.ProxyPort > 0 ? settings.ProxyPort.ToString() : "8080";

                // Autenticação
                chkProxyAuth.IsChecked = settings.ProxyRequiresAuth;
                // The credential fields stay filled even while disabled, so turning authentication
                // back on shows the saved user and password again.
                pnlProxyAuthFields.IsEnabled = settings.ProxyRequiresAuth;
                pnlProxyAuthFields.Opacity = settings.ProxyRequiresAuth ? 1.0 : 0.5;
                txtProxyUser.Text = settings.ProxyUsername;
                txtProxyPassword.Password = settings.ProxyPassword;

                // Opções adicionais
                chkBypassLocal.IsChecked = settings.BypassProxyOnLocal;

                // Ambiente
                if (EnvironmentConfig.CurrentEnvironment == AppEnvironment.Homologacao)
                {
                    rbEnvHomologacao.IsChecked = true;
                }
                else
                {
                    // Every environment other than Homologacao lands here and checks the
                    // production option.
                    rbEnvProducao.IsChecked = true;
                }

                AtualizarStatusServico();
            }
            catch (Exception ex)
            {
                HelperClass.Log("AgentSettings", "Erro ao carregar configurações: " + ex.Message, null, null, true, false);
            }
        }

        /// <summary>
        /// Picks one of three states in order: running, then installed but stopped, then not
        /// installed. Running is tested first because a running service is also installed, and only
        /// the not-installed state disables the restart button.
        /// </summary>
        private void AtualizarStatusServico()
        {
            try
            {
                if (ServiceManager.IsServiceRunning())
                {
                    lblServiceStatus.Text = "🟢 Em Execução (Serviço ativo 24/7)";
                    lblServiceStatus.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(22, 163, 74)); // Green
                    btnRestartService.IsEnabled = true;
                }
                else if (ServiceManager.IsServiceInstalled())
                {
                    lblServiceStatus.Text = "🟡 Parado (Serviço instalado)";
                    lblServiceStatus.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(245, 158, 11)); // Amber
                    btnRestartService.IsEnabled = true;
                }
                else
                {
                    lblServiceStatus.Text = "⚪ Não Instalado (Executando apenas em modo local)";
                    lblServiceStatus.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(100, 116, 139)); // Slate gray
                    btnRestartService.IsEnabled = false;
                }
            }
            catch
            {
                // If either ServiceManager call throws, only the text changes; the previous colour
                // and restart button state remain.
                lblServiceStatus.Text = "Status indisponível";
            }
        }

        private void ProxyMode_Changed(object sender, RoutedEventArgs e)
        {
            // Returns early until the window has loaded, so IsChecked assignments made from the
            // constructor leave the panel as CarregarConfiguracoes set it.
            if (!IsLoaded) return;

            // IsChecked is a nullable bool, so comparing it to true treats null (indeterminate)
            // the same as unchecked.
            bool useProxy = rbUseProxy.IsChecked == true;
            pnlProxyDetails.IsEnabled = useProxy;
            pnlProxyDetails.Opacity = useProxy ? 1.0 : 0.5;
        }

        private void ProxyAuth_Changed(object sender, RoutedEventArgs e)
        {
            if (!IsLoaded) return;

            bool reqAuth = chkProxyAuth.IsChecked == true;
            pnlProxyAuthFields.IsEnabled = reqAuth;
            pnlProxyAuthFields.Opacity = reqAuth ? 1.0 : 0.5;
        }

        private async void TestConnection_Click(object sender, RoutedEventArgs e)
        {
            // The button stays disabled while the test is awaited, so a second click cannot start
            // an overlapping test.
            btnTestConnection.IsEnabled = false;
            lblTestStatus.Text = "Testando conexão com o servidor...";
            lblTestStatus.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(100, 116, 139));

            // The test fills its own NetworkSettings with the form values, so the shared instance
            // keeps the saved values until Save, even if the dialog is then cancelled.
            var settings = new NetworkSettings();

            // Aplicar as configurações temporariamente para o teste
            settings.UseProxy = rbUseProxy.IsChecked == true;
            settings.ProxyHost = txtProxyHost.Text.Trim();
            // Non-numeric or empty port text, or a port outside 1-65535, falls back to 8080.
            if (int.TryParse(txtProxyPort.Text.Trim(), out int port) && port > 0 && port <= 65535)
            {
                // E.g. " 3128 " trims to 3128 and is kept, while "0", "abc" or "70000" all give
                // 8080.
                settings.ProxyPort = port;
            }
            else
            {
                settings.ProxyPort = 8080;
            }
            settings.ProxyRequiresAuth = chkProxyAuth.IsChecked == true;
            settings.ProxyUsername = txtProxyUser.Text.Trim();
            settings.ProxyPassword = txtProxyPassword.Password;
            settings.BypassProxyOnLocal = chkBypassLocal.IsChecked == true;

            // URL de destino baseada no ambiente selecionado na janela
            string targetUrl = rbEnvHomologacao.IsChecked == true
                ? "https://homolog.vsafe.api.example/"
                : "https://vsafe.api.example/";

            // The URL follows the environment chosen in the window, not the saved one, so an
            // environment can be tested before it is saved. The log records host, port and the
            // auth flag but not the user name or password.
            HelperClass.Log("AgentSettings", $"Iniciando teste de conectividade HTTP/API. Destino: {targetUrl} | Proxy: {(settings.UseProxy ? $"{settings.ProxyHost}:{settings.ProxyPort}" : "Direto")} | Auth: {settings.ProxyRequiresAuth}");

            // TestConnectionAsync returns a tuple: a success flag, a message shown on failure, and
            // a latency reported in milliseconds.
            var (success, message, latency) = await settings.TestConnectionAsync(targetUrl);

            // Re-enabled before the result branches, so both outcomes leave the button usable for
            // another test.
            btnTestConnection.IsEnabled = true;

            if (success)
            {
                lblTestStatus.Text = $"Conexão bem-sucedida! Resposta em {latency} ms.";
                lblTestStatus.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(22, 163, 74)); // Green
                HelperClass.Log("AgentSettings", $"Teste de conectividade com {targetUrl} bem-sucedido! Latência: {latency} ms.");
            }
            else
            {
                lblTestStatus.Text = "Falha ao conectar: " + message;
                lblTestStatus.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(220, 38, 38)); // Red
                HelperClass.Log("AgentSettings", "Falha no teste de conectividade com " + targetUrl + ": " + message);
            }
        }

        /// <summary>
        /// Disables the button and shows an amber in-progress status until the restart and the
        /// status refresh have finished.
        /// </summary>
        private async void RestartService_Click(object sender, RoutedEventArgs e)
        {
            btnRestartService.IsEnabled = false;
            lblServiceStatus.Text = "Reiniciando serviço...";
            lblServiceStatus.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(245, 158, 11));
            HelperClass.Log("AgentSettings", "Ação do Usuário: Clique em 'Reiniciar Serviço'. Iniciando processo de reinício do VSafeAgentService...");

            // RestartService blocks, so it runs off the UI thread.
            bool success = await Task.Run(() => ServiceManager.RestartService());

            // The status is read 500 ms after RestartService returns, and AtualizarStatusServico
            // then replaces the in-progress text and colour.
            await Task.Delay(500);
            AtualizarStatusServico();
            btnRestartService.IsEnabled = true;

            if (success)
            {
                HelperClass.Log("AgentSettings", "Serviço reiniciado com êxito pelo usuário a partir da janela de configurações.");
                MessageBox.Show("O Serviço Windows do VSafe foi reiniciado com sucesso e está em execução!", "Serviço VSafe", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                HelperClass.Log("AgentSettings", "Falha ao reiniciar o serviço a partir da janela de configurações. Verifique o arquivo de logs.");
                MessageBox.Show("Não foi possível reiniciar o Serviço Windows automaticamente.\nConsulte os logs em C:\\ProgramData\\Lanbevan\\VSafe\\Logs para maiores detalhes.", "Aviso", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Copies the form into the shared NetworkSettings instance and saves it. Those fields stay
        /// changed in memory even if Save or a later step throws, in which case the error is shown
        /// and the window stays open.
        /// </summary>
        private async void Save_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                HelperClass.Log("AgentSettings", "Ação do Usuário: Clique em 'Salvar Configurações'. Persistindo alterações...");

                var settings = NetworkSettings.Instance;
                settings.UseProxy = rbUseProxy.IsChecked == true;
                settings.ProxyHost = txtProxyHost.Text.Trim();

                // Same 8080 fallback as the connection test, so a test and a save on the same
                // input use the same port.
                if (int.TryParse(txtProxyPort.Text.Trim(), out int port) && port > 0 && port <= 65535)
                {
                    settings.ProxyPort = port;
                }
                else
                {
                    settings.ProxyPort = 8080;
                }

                settings.ProxyRequiresAuth = chkProxyAuth.IsChecked == true;
                settings.ProxyUsername = txtProxyUser.Text.Trim();
                settings.ProxyPassword = txtProxyPassword.Password;
                settings.BypassProxyOnLocal = chkBypassLocal.IsChecked == true;

                settings.Save();
                HelperClass.Log("AgentSettings", $"Configurações de rede salvas: UseProxy={settings.UseProxy}, Host={settings.ProxyHost}:{settings.ProxyPort}, Auth={settings.ProxyRequiresAuth}, BypassLocal={settings.BypassProxyOnLocal}");

                // Ambiente de Nuvem (Produção ou Homologação)
                var selectedEnv = rbEnvHomologacao.IsChecked == true ? AppEnvironment.Homologacao : AppEnvironment.Producao;
                // The environment is saved, and the IPC client told, only when the selection
                // differs from the current one.
                if (selectedEnv != EnvironmentConfig.CurrentEnvironment)
                {
                    HelperClass.Log("AgentSettings", $"Ambiente cloud alterado de {EnvironmentConfig.CurrentEnvironment} para {selectedEnv}");
                    EnvironmentConfig.Save(selectedEnv);

                    if (Classes.IPC.IpcClient.Instance.IsConnected)
                    {
                        // The returned task is discarded without awaiting, so the dialog goes on
                        // and closes without waiting for the client's reply. Nothing is sent when
                        // the IPC client isn't connected.
                        _ = Classes.IPC.IpcClient.Instance.SetEnvironmentAsync(selectedEnv);
                    }
                }

                // Opções adicionais
                if (chkAutoStartLogon.IsChecked == true)
                {
                    // An unchecked box does nothing here, so an existing start-with-OS setting is
                    // not removed. This inner catch logs a failure without stopping the rest of
                    // the save.
                    try
                    {
                        Config.IniciarComSO();
                        HelperClass.Log("AgentSettings", "Inicialização com SO configurada no registro/tarefa agendada.");
                    }
                    catch (Exception ex)
                    {
                        HelperClass.Log("AgentSettings", "Falha ao configurar inicialização com SO: " + ex.Message, null, null, true, false);
                    }
                }

                // The restart offer appears only when the service is running; otherwise a plain
                // confirmation is shown. The restart's success flag is not checked or reported
                // here.
                if (ServiceManager.IsServiceRunning())
                {
                    var result = MessageBox.Show("As novas configurações foram salvas com sucesso!\n\nDeseja reiniciar o Serviço Windows agora para que as alterações tenham efeito imediato?", "Configurações Salvas", MessageBoxButton.YesNo, MessageBoxImage.Question);
                    if (result == MessageBoxResult.Yes)
                    {
                        HelperClass.Log("AgentSettings", "Usuário optou por reiniciar o serviço após salvar alterações.");
                        // Runs off the UI thread because RestartService blocks, and awaiting it
                        // keeps the window open until the restart returns.
                        await Task.Run(() => ServiceManager.RestartService());
                    }
                }
                else
                {
                    MessageBox.Show("Configurações salvas com sucesso!", "Configurações", MessageBoxButton.OK, MessageBoxImage.Information);
                }

                // DialogResult true tells the caller of ShowDialog that the settings were saved.
                this.DialogResult = true;
                this.Close();
            }
            catch (Exception ex)
            {
                HelperClass.Log("AgentSettings", "Erro crítico ao salvar configurações: " + ex.Message);
                MessageBox.Show("Erro ao salvar configurações:\n" + ex.Message, "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
