using System;
using System.Threading.Tasks;
using Microsoft.Win32;

namespace VSafe_Agent.Classes
{
    public static class Config
    {
        /// <summary>
        /// Endereço base da API do ambiente configurado por ConfiguraAPI.
        /// </summary>
        public static string UrlAPI { get; private set; }

        public static Task ConfiguraAPI()
        {
            UrlAPI = EnvironmentConfig.CurrentEnvironment == AppEnvironment.Homologacao
                ? "https://homolog.vsafe.api.example/"
                : "https://vsafe.api.example/";
            HelperClass.Log("Config", $"API configurada para {EnvironmentConfig.CurrentEnvironment}: {UrlAPI}");
            return Task.CompletedTask;
        }

        /// <summary>
        /// Registra o agente para iniciar no logon do usuário atual (chave Run do HKCU).
        /// </summary>
        public static void IniciarComSO()
        {
            using (var chave = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run"))
            {
                chave.SetValue("VSafeAgent", "\"" + Environment.ProcessPath + "\"");
            }
        }
    }
}
