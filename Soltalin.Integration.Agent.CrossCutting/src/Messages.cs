namespace Soltalin.Integration.Agent.CrossCutting.IoC
{
    public static class Messages
    {
        /// <summary>
        /// The text logged and stored for an error no other message describes.
        /// </summary>
        public const string Ops = "Ops! Ocorreu um erro inesperado, entre em contato com o suporte.";
    }
}
