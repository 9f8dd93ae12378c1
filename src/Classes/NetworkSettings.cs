using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

namespace VSafe_Agent.Classes
{
    public class NetworkSettings
    {
        internal static readonly string ArquivoConfiguracao = Path.Combine(HelperClass.DataFolder, "network.json");

        private static NetworkSettings _instance;

        public static NetworkSettings Instance => _instance ?? (_instance = Carregar());

        public bool UseProxy { get; set; }
        public string ProxyHost { get; set; } = "";
        public int ProxyPort { get; set; }
        public bool ProxyRequiresAuth { get; set; }
        public string ProxyUsername { get; set; } = "";
        public string ProxyPassword { get; set; } = "";
        public bool BypassProxyOnLocal { get; set; }

        internal static NetworkSettings Carregar()
        {
            if (!File.Exists(ArquivoConfiguracao))
            {
                return new NetworkSettings();
            }
            return JsonSerializer.Deserialize<NetworkSettings>(File.ReadAllText(ArquivoConfiguracao));
        }

        public void Save()
        {
            Directory.CreateDirectory(HelperClass.DataFolder);
            File.WriteAllText(ArquivoConfiguracao, JsonSerializer.Serialize(this));
        }

        /// <summary>
        /// Faz um GET em url, direto ou pelo proxy configurado, e mede o tempo até a resposta.
        /// </summary>
        public async Task<(bool success, string message, long latency)> TestConnectionAsync(string url)
        {
            var cronometro = Stopwatch.StartNew();
            try
            {
                var handler = new HttpClientHandler { UseProxy = UseProxy };
                if (UseProxy)
                {
                    var proxy = new WebProxy(ProxyHost, ProxyPort) { BypassProxyOnLocal = BypassProxyOnLocal };
                    if (ProxyRequiresAuth)
                    {
                        proxy.Credentials = new NetworkCredential(ProxyUsername, ProxyPassword);
                    }
                    handler.Proxy = proxy;
                }

                using (var cliente = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(15) })
                using (var resposta = await cliente.GetAsync(url))
                {
                    if (resposta.IsSuccessStatusCode)
                    {
                        return (true, "OK", cronometro.ElapsedMilliseconds);
                    }
                    return (false, $"HTTP {(int)resposta.StatusCode} {resposta.ReasonPhrase}", cronometro.ElapsedMilliseconds);
                }
            }
            catch (Exception ex)
            {
                return (false, ex.Message, cronometro.ElapsedMilliseconds);
            }
        }
    }
}
