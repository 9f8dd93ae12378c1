using System;
using System.IO;

namespace VSafe_Agent.Classes
{
    public static class HelperClass
    {
        /// <summary>
        /// Pasta de dados do agente (C:\ProgramData\Lanbevan\VSafe no Windows): configurações e Logs.
        /// </summary>
        public static readonly string DataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Lanbevan", "VSafe");

        private static readonly object _travaLog = new object();

        internal static string LogFile => Path.Combine(DataFolder, "Logs", DateTime.Now.ToString("yyyy-MM-dd") + ".log");

        public static void Log(string source, string message, Exception exception = null, string details = null, bool isError = false, bool writeToConsole = false)
        {
            string linha = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} [{source}] {(isError ? "ERRO: " : "")}{message}";
            if (exception != null)
            {
                linha += " | " + exception;
            }
            if (details != null)
            {
                linha += " | " + details;
            }
            if (writeToConsole)
            {
                Console.WriteLine(linha);
            }

            // Uma falha ao gravar o log não deve derrubar quem está registrando.
            try
            {
                lock (_travaLog)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(LogFile));
                    File.AppendAllText(LogFile, linha + Environment.NewLine);
                }
            }
            catch
            {
            }
        }
    }
}
