using System;
using System.ServiceProcess;

namespace VSafe_Agent.Classes.Service
{
    public static class ServiceManager
    {
        private const string NomeServico = "VSafeAgentService";
        private static readonly TimeSpan TempoEspera = TimeSpan.FromSeconds(30);

        public static bool IsServiceInstalled()
        {
            return ObterStatus() != null;
        }

        public static bool IsServiceRunning()
        {
            return ObterStatus() == ServiceControllerStatus.Running;
        }

        public static bool RestartService()
        {
            try
            {
                using (var servico = new ServiceController(NomeServico))
                {
                    if (servico.Status == ServiceControllerStatus.Running)
                    {
                        HelperClass.Log("ServiceManager", $"Parando o serviço {NomeServico}...");
                        servico.Stop();
                        servico.WaitForStatus(ServiceControllerStatus.Stopped, TempoEspera);
                    }

                    HelperClass.Log("ServiceManager", $"Iniciando o serviço {NomeServico}...");
                    servico.Start();
                    servico.WaitForStatus(ServiceControllerStatus.Running, TempoEspera);
                    HelperClass.Log("ServiceManager", $"Serviço {NomeServico} em execução.");
                    return true;
                }
            }
            catch (Exception ex)
            {
                HelperClass.Log("ServiceManager", $"Falha ao reiniciar o serviço {NomeServico}: {ex.Message}", null, null, true, false);
                return false;
            }
        }

        // null quando o serviço não pode ser consultado: não instalado ou sem Service Control Manager.
        private static ServiceControllerStatus? ObterStatus()
        {
            try
            {
                using (var servico = new ServiceController(NomeServico))
                {
                    return servico.Status;
                }
            }
            catch
            {
                return null;
            }
        }
    }
}
