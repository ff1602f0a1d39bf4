/*
 * Base class for command-line programs: a subclass implements Execute, and the caller invokes Run,
 * which prints the assembly title and version and maps any unhandled exception to error code 3.
 * The options "log", "silent" and "wait" enable a log file, suppress console output and pause
 * before exit. Error paths go through Error and Halt, which end the process with Environment.Exit,
 * using code 1 for invalid arguments and 2 for a missing or invalid option.
 */
using System;
using System.IO;
using System.Reflection;

namespace Zalbevan
{
    public abstract class ConsoleApplication
    {
        protected ConsoleApplication(String[] args)
        {
            this.CommandLine = new CommandLine(args);

            if (this.CommandLine.HasOption("log"))
            {
                Tracer.EnableLogFile(true);
            }

            this.SilentMode = this.CommandLine.HasOption("silent");
            // The title, version and executable paths all come from the assembly that
            // GetCallingAssembly returns for this constructor.
            this.Assembly = Assembly.GetCallingAssembly();
            this.ExecutableFilePath = new Uri(this.Assembly.Location).LocalPath;
            this.ExecutableDirectoryPath = Path.GetDirectoryName(this.ExecutableFilePath);
        }

        public Int32 Run()
        {
            try
            {
                // A missing AssemblyTitleAttribute makes the cast null and throws here, and the
                // catch turns that into error 3.
                this.WriteLine($"{(this.Assembly.GetCustomAttribute(typeof(AssemblyTitleAttribute)) as AssemblyTitleAttribute).Title} {this.Assembly.GetName().Version}");
                return this.Execute();
            }
            catch (Exception ex)
            {
                // Passing an Exception selects the overload that appends the exception type and
                // message.
                return this.Error(3, "Unhandled exception", ex);
            }
        }

        protected abstract Int32 Execute();

        protected Int32 Halt(Int32 errorCode)
        {
            if (errorCode != 0)
            {
                this.WriteLine();
            }

            if (this.CommandLine.HasOption("wait"))
            {
                this.WriteLine("Press any key to continue...");
                Console.ReadKey(intercept: true);
            }

            // Environment.Exit ends the process, so the return below only satisfies the signature.
            Environment.Exit(errorCode);
            return errorCode;
        }

        protected void WriteLine() => this.WriteLine("");

        protected void WriteLine(String text)
        {
            // Output is always traced, and it is echoed to the console only when "silent" was not
            // given.
            Tracer.Trace(text);

            if (!this.SilentMode)
            {
                Console.WriteLine(text);
            }
        }

        protected void Write(String text)
        {
            Tracer.Trace(text);

            if (!this.SilentMode)
            {
                Console.Write(text);
            }
        }

        protected virtual Int32 Help()
        {
            return this.Error(1, $"Invalid command line argument(s):{Environment.NewLine}{Environment.CommandLine}");
        }

        protected Int32 MissingOption(String optionName) => this.Error(2, $"Option '{optionName}' is missing");

        protected Int32 InvalidOption(String optionName) => this.Error(2, $"Option '{optionName}' is invalid");

        protected Int32 Error(Int32 errorCode, String errorMessage, params Object[] parameters) => this.Error(errorCode, errorMessage, null, parameters);

        protected Int32 Error(Int32 errorCode, String errorMessage, Exception ex, params Object[] parameters)
        {
            if (parameters.Length > 0)
            {
                errorMessage += " (";

                // Parameters are quoted and joined with commas: Error(2, "Bad", "x", 5) gives "Bad
                // ('x','5')".
                for (var i = 0; i < parameters.Length; i++)
                {
                    if (i > 0)
                    {
                        errorMessage += ",";
                    }

                    errorMessage += $"'{parameters[i]}'";
                }

                errorMessage += ")";
            }

            if (ex == null)
            {
                Tracer.Error($"Error {errorCode}: {errorMessage}");
            }
            else
            {
                errorMessage += $" [{ex.GetType().Name}] {ex.Message}";
                Tracer.Error($"Error {errorCode}: {errorMessage}", ex);
            }

            this.WriteLine();
            this.WriteLine($"ERROR {errorCode}: {errorMessage}");

            return this.Halt(errorCode);
        }

        public String GetRequiredOptionValue(String optionName)
        {
            var optionValue = this.CommandLine.GetOptionValue(optionName);

            if (String.IsNullOrEmpty(optionValue))
            {
                // MissingOption exits the process, so this method returns only when a value is
                // present.
                this.MissingOption(optionName);
            }

            return optionValue;
        }

        protected CommandLine CommandLine { get; }

        protected Boolean SilentMode { get; }

        protected Assembly Assembly { get; }

        protected String ExecutableFilePath { get; }

        protected String ExecutableDirectoryPath { get; }
    }
}
