namespace VSafe_Agent.Classes
{
    public enum AppEnvironment
    {
        Producao,
        Homologacao
    }
}
