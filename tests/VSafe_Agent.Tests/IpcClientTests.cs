using System.IO;
using System.IO.Pipes;
using System.Text.Json;
using System.Threading.Tasks;
using VSafe_Agent.Classes;
using VSafe_Agent.Classes.IPC;
using Xunit;

namespace VSafe_Agent.Tests
{
    public class IpcClientTests
    {
        [Fact]
        public async Task EnviaAmbienteEPerdeAConexaoQuandoOServicoFecha()
        {
            var cliente = IpcClient.Instance;
            using (var servidor = new NamedPipeServerStream(IpcClient.PipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
            {
                var conexao = servidor.WaitForConnectionAsync();
                Assert.True(await cliente.ConnectAsync());
                await conexao;
                Assert.True(cliente.IsConnected);

                var envio = cliente.SetEnvironmentAsync(AppEnvironment.Homologacao);
                string pedido = await new StreamReader(servidor).ReadLineAsync();
                await new StreamWriter(servidor) { AutoFlush = true }.WriteLineAsync("{\"Success\":true,\"Environment\":\"Homologacao\"}");

                Assert.True(await envio);
                using (var json = JsonDocument.Parse(pedido))
                {
                    Assert.Equal("SetEnvironment", json.RootElement.GetProperty("Command").GetString());
                    Assert.Equal("Homologacao", json.RootElement.GetProperty("Environment").GetString());
                }
            }

            Assert.False(await cliente.SetEnvironmentAsync(AppEnvironment.Producao));
            Assert.False(cliente.IsConnected);
        }

        [Fact]
        public async Task SemServicoConnectAsyncFalha()
        {
            Assert.False(await IpcClient.Instance.ConnectAsync(200));
            Assert.False(IpcClient.Instance.IsConnected);
        }
    }
}
