using System.IO;
using System.Linq;
using VSafe_Agent.Classes;
using VSafe_Agent.Classes.Service;
using Xunit;

namespace VSafe_Agent.Tests
{
    public class ServiceManagerTests
    {
        [Fact]
        public void SemServicoReiniciarFalhaERegistraErroNoLog()
        {
            Assert.False(ServiceManager.IsServiceInstalled());
            Assert.False(ServiceManager.IsServiceRunning());
            int linhasAntes = File.Exists(HelperClass.LogFile) ? File.ReadAllLines(HelperClass.LogFile).Length : 0;

            Assert.False(ServiceManager.RestartService());

            Assert.Contains(File.ReadAllLines(HelperClass.LogFile).Skip(linhasAntes), linha => linha.Contains("[ServiceManager] ERRO: "));
        }
    }
}
