/*
 * Lets the user choose between the production and homologation cloud environments, starting from
 * the saved one. Saving persists only a changed choice, sets EnvironmentChanged and reloads the
 * API configuration before closing with DialogResult true, while cancel closes with false.
 */
using System;
using System.Windows;
using VSafe_Agent.Classes;

namespace VSafe_Agent.Windows
{
    public partial class EnvironmentSelectorWindow : Window
    {
        /// <summary>
        /// True only after a save that changed the environment, so callers can read it once
        /// ShowDialog returns.
        /// </summary>
        public bool EnvironmentChanged { get; private set; } = false;

        public EnvironmentSelectorWindow()
        {
            InitializeComponent();
            CarregarAmbienteAtual();
        }

        private void CarregarAmbienteAtual()
        {
            var env = EnvironmentConfig.CurrentEnvironment;
            if (env == AppEnvironment.Homologacao)
            {
                rbHomologacao.IsChecked = true;
            }
            else
            {
                rbProducao.IsChecked = true;
            }
        }

        private async void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            AppEnvironment selectedEnv = rbHomologacao.IsChecked == true
                ? AppEnvironment.Homologacao
                : AppEnvironment.Producao;

            // Reselecting the current environment skips the save and the API reload but still
            // closes with DialogResult true.
            if (selectedEnv != EnvironmentConfig.CurrentEnvironment)
            {
                EnvironmentConfig.Save(selectedEnv);
                EnvironmentChanged = true;

                // Recarrega a configuração da API imediatamente
                await Config.ConfiguraAPI();
            }

            this.DialogResult = true;
            this.Close();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
