namespace Zalbevan.Tests
{
    using System;

    internal class EchoTool : ConsoleApplication
    {
        private EchoTool(String[] args) : base(args)
        {
        }

        private static Int32 Main(String[] args) => new EchoTool(args).Run();

        protected override Int32 Execute()
        {
            // Any other command, or none, falls back to Help, whose result becomes the exit code;
            // "fail" throws out of Execute.
            switch (this.CommandLine.Command)
            {
                case "echo":
                    this.WriteLine(this.GetRequiredOptionValue("text"));
                    return 0;
                case "fail":
                    throw new InvalidOperationException("failed");
                default:
                    return this.Help();
            }
        }
    }
}
