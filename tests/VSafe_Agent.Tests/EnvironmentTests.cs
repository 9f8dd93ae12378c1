using System.IO;
using System.Threading.Tasks;
using VSafe_Agent.Classes;
using Xunit;

namespace VSafe_Agent.Tests
{
    public class EnvironmentTests
    {
        [Fact]
        public async Task TrocaParaHomologacaoComoOSeletorFaz()
        {
            var anterior = EnvironmentConfig.CurrentEnvironment;
            try
            {
                EnvironmentConfig.Save(AppEnvironment.Homologacao);
                await Config.ConfiguraAPI();

                Assert.Equal(AppEnvironment.Homologacao, EnvironmentConfig.CurrentEnvironment);
                Assert.Equal("https://homolog.vsafe.api.example/", Config.UrlAPI);
                Assert.Equal("Homologacao", File.ReadAllText(EnvironmentConfig.ArquivoAmbiente));
            }
            finally
            {
                EnvironmentConfig.Save(anterior);
                await Config.ConfiguraAPI();
            }
        }
    }
}
