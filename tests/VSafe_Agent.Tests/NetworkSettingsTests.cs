using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using VSafe_Agent.Classes;
using Xunit;

namespace VSafe_Agent.Tests
{
    public class NetworkSettingsTests
    {
        [Fact]
        public void ValoresSalvosVoltamDoArquivo()
        {
            string arquivo = NetworkSettings.ArquivoConfiguracao;
            byte[] original = File.Exists(arquivo) ? File.ReadAllBytes(arquivo) : null;
            try
            {
                var settings = NetworkSettings.Instance;
                settings.UseProxy = true;
                settings.ProxyHost = "proxy.local";
                settings.ProxyPort = 3128;
                settings.ProxyRequiresAuth = true;
                settings.ProxyUsername = "ana";
                settings.ProxyPassword = "segredo";
                settings.BypassProxyOnLocal = true;
                settings.Save();

                var lido = NetworkSettings.Carregar();
                Assert.Equal((true, "proxy.local", 3128, true, "ana", "segredo", true),
                    (lido.UseProxy, lido.ProxyHost, lido.ProxyPort, lido.ProxyRequiresAuth, lido.ProxyUsername, lido.ProxyPassword, lido.BypassProxyOnLocal));
            }
            finally
            {
                if (original == null)
                {
                    File.Delete(arquivo);
                }
                else
                {
                    File.WriteAllBytes(arquivo, original);
                }
            }
        }

        [Fact]
        public async Task ConexaoDiretaInformaSucessoOuStatusHttp()
        {
            string url = $"http://127.0.0.1:{PortaLivre()}/";
            var servidor = new HttpListener();
            servidor.Prefixes.Add(url);
            servidor.Start();
            try
            {
                var atendimento = Task.Run(async () =>
                {
                    foreach (int status in new[] { 200, 404 })
                    {
                        var contexto = await servidor.GetContextAsync();
                        contexto.Response.StatusCode = status;
                        contexto.Response.Close();
                    }
                });
                var settings = NetworkSettings.Instance;
                settings.UseProxy = false;

                var (success, _, latency) = await settings.TestConnectionAsync(url);
                Assert.True(success);
                Assert.True(latency >= 0);

                var (falhou, message, _) = await settings.TestConnectionAsync(url);
                Assert.False(falhou);
                Assert.Equal("HTTP 404 Not Found", message);
                await atendimento;
            }
            finally
            {
                servidor.Stop();
            }
        }

        [Fact]
        public async Task ProxyComAutenticacaoRecebeCredenciais()
        {
            var proxy = new TcpListener(IPAddress.Loopback, 0);
            proxy.Start();
            string pedido = null;
            string credenciais = null;
            var atendimento = Task.Run(async () =>
            {
                // Responde 407 até chegar o cabeçalho Proxy-Authorization; no máximo três conexões.
                for (int i = 0; i < 3 && credenciais == null; i++)
                {
                    using (var conexao = await proxy.AcceptTcpClientAsync())
                    {
                        var stream = conexao.GetStream();
                        var leitor = new StreamReader(stream);
                        pedido = await leitor.ReadLineAsync();
                        string linha;
                        while (!string.IsNullOrEmpty(linha = await leitor.ReadLineAsync()))
                        {
                            if (linha.StartsWith("Proxy-Authorization: Basic "))
                            {
                                credenciais = Encoding.UTF8.GetString(Convert.FromBase64String(linha.Substring(27)));
                            }
                        }
                        string resposta = credenciais == null
                            ? "HTTP/1.1 407 Proxy Authentication Required\r\nProxy-Authenticate: Basic realm=\"teste\"\r\n"
                            : "HTTP/1.1 200 OK\r\n";
                        await stream.WriteAsync(Encoding.ASCII.GetBytes(resposta + "Content-Length: 0\r\nConnection: close\r\n\r\n"));
                    }
                }
            });
            try
            {
                var settings = NetworkSettings.Instance;
                settings.UseProxy = true;
                settings.ProxyHost = "127.0.0.1";
                settings.ProxyPort = ((IPEndPoint)proxy.LocalEndpoint).Port;
                settings.ProxyRequiresAuth = true;
                settings.ProxyUsername = "ana";
                settings.ProxyPassword = "segredo";
                settings.BypassProxyOnLocal = false;

                var (success, message, _) = await settings.TestConnectionAsync("http://vsafe.api.example/");

                Assert.True(success, message);
                Assert.StartsWith("GET http://vsafe.api.example/ ", pedido);
                Assert.Equal("ana:segredo", credenciais);
            }
            finally
            {
                proxy.Stop();
            }
        }

        [Fact]
        public async Task DestinoSemServidorFalhaComMensagem()
        {
            var settings = NetworkSettings.Instance;
            settings.UseProxy = false;

            var (success, message, _) = await settings.TestConnectionAsync($"http://127.0.0.1:{PortaLivre()}/");

            Assert.False(success);
            Assert.False(string.IsNullOrWhiteSpace(message));
        }

        private static int PortaLivre()
        {
            var ouvinte = new TcpListener(IPAddress.Loopback, 0);
            ouvinte.Start();
            int porta = ((IPEndPoint)ouvinte.LocalEndpoint).Port;
            ouvinte.Stop();
            return porta;
        }
    }
}
