/*
 * Builds a client pipe endpoint from a base name, giving the base its own ".Client" name and the
 * matching server name.
 */
namespace Zalbevan
{
    using System;
    using System.IO.Pipes;
    public sealed class NamedPipeClient : NamedPipeBase
    {
        public static String GetPipeName(String pipeName) => pipeName + ".Client";
        public NamedPipeClient(String pipeName) : base(GetPipeName(pipeName), NamedPipeServer.GetPipeName(pipeName))
        {
        }
    }
}
