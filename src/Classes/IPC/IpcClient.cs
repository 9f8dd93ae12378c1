using System;
using System.IO;
using System.IO.Pipes;
using System.Text.Json;
using System.Threading.Tasks;

namespace VSafe_Agent.Classes.IPC
{
    /// <summary>
    /// Cliente do pipe nomeado do VSafeAgentService: uma linha JSON de pedido, uma linha JSON de resposta
    /// (formato no README).
    /// </summary>
    public class IpcClient
    {
        public const string PipeName = "VSafeAgentIpc";

        public static IpcClient Instance { get; } = new IpcClient();

        private NamedPipeClientStream _pipe;
        private StreamReader _leitor;
        private StreamWriter _escritor;

        private IpcClient()
        {
        }

        public bool IsConnected => _pipe != null && _pipe.IsConnected;

        public async Task<bool> ConnectAsync(int timeoutMs = 2000)
        {
            _pipe?.Dispose();
            _pipe = new NamedPipeClientStream(".", PipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
            try
            {
                await _pipe.ConnectAsync(timeoutMs);
                _leitor = new StreamReader(_pipe);
                _escritor = new StreamWriter(_pipe) { AutoFlush = true };
                HelperClass.Log("IpcClient", "Conectado ao serviço pelo pipe " + PipeName);
                return true;
            }
            catch (Exception ex)
            {
                _pipe.Dispose();
                HelperClass.Log("IpcClient", "Não foi possível conectar ao serviço: " + ex.Message, null, null, true, false);
                return false;
            }
        }

        public async Task<bool> SetEnvironmentAsync(AppEnvironment environment)
        {
            try
            {
                await _escritor.WriteLineAsync(JsonSerializer.Serialize(new { Command = "SetEnvironment", Environment = environment.ToString() }));
                string linha = await _leitor.ReadLineAsync();
                if (linha == null)
                {
                    throw new IOException("O serviço encerrou a conexão.");
                }
                using (var resposta = JsonDocument.Parse(linha))
                {
                    return resposta.RootElement.GetProperty("Success").GetBoolean();
                }
            }
            catch (Exception ex)
            {
                HelperClass.Log("IpcClient", "Falha ao enviar o ambiente ao serviço: " + ex.Message, null, null, true, false);
                _pipe.Dispose();
                return false;
            }
        }
    }
}
