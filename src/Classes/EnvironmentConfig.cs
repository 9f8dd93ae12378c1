using System;
using System.IO;

namespace VSafe_Agent.Classes
{
    public static class EnvironmentConfig
    {
        internal static readonly string ArquivoAmbiente = Path.Combine(HelperClass.DataFolder, "environment.txt");

        private static AppEnvironment? _ambienteAtual;

        public static AppEnvironment CurrentEnvironment
        {
            get
            {
                if (_ambienteAtual == null)
                {
                    _ambienteAtual = File.Exists(ArquivoAmbiente) && Enum.TryParse(File.ReadAllText(ArquivoAmbiente).Trim(), out AppEnvironment lido)
                        ? lido
                        : AppEnvironment.Producao;
                }
                return _ambienteAtual.Value;
            }
        }

        public static void Save(AppEnvironment environment)
        {
            Directory.CreateDirectory(HelperClass.DataFolder);
            File.WriteAllText(ArquivoAmbiente, environment.ToString());
            _ambienteAtual = environment;
        }
    }
}
