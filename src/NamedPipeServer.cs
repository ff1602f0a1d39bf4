namespace Zalbevan
{
    using System;

    public sealed class NamedPipeServer : NamedPipeBase
    {
        public static String GetPipeName(String pipeName) => pipeName + ".Server";

        /// <summary>
        /// Serves on the server name and sends to the client name, the mirror of NamedPipeClient.
        /// </summary>
        public NamedPipeServer(String pipeName) : base(GetPipeName(pipeName), NamedPipeClient.GetPipeName(pipeName))
        {
        }
    }
}
