/*
 * Parses arguments into an optional leading command, lowercased, followed by dash-prefixed options
 * stored by name with an optional value after '='. Arguments after the first that lack a leading
 * dash are skipped.
 */
using System;

namespace Zalbevan
{
    public class CommandLine
    {
        public String Command { get; }

        public Boolean HasCommand => !String.IsNullOrEmpty(this.Command);

        private readonly DictionaryNoCase<String> _options = new DictionaryNoCase<String>();

        public Boolean HasOption(String optionName) => _options.ContainsKey(optionName);

        public Boolean OptionHasValue(String optionName) => this.GetOptionValue(optionName) != null;

        public String GetOptionValue(String optionName) => _options.TryGetValue(optionName, out var value) ? value : null;

        public CommandLine() : this(Environment.GetCommandLineArgs()) { }

        public CommandLine(String[] args)
        {
            Boolean StartWithDash(String text) => (text.Length > 0) && (text[0] == '-');

            // Command first, if present
            var i = 0;
            if ((args.Length > 0) && !StartWithDash(args[0]))
            {
                this.Command = args[0].Trim().ToLower();
                i++;
            }

            // Options after command
            while (i < args.Length)
            {
                var text = args[i].Trim();
                i++;

                if (!StartWithDash(text))
                {
                    continue;
                }

                // Only an '=' after the first character splits key from value. '-port=80' stores
                // port with 80, while '-flag' or '-=x' stores the rest with a null value.
                // OptionHasValue is therefore false for those but true for '-flag='. A repeated
                // option keeps its last value.
                var index = text.IndexOf('=');
                if (index > 0)
                {
                    var key = text.Substring(1, index - 1).Trim();
                    var value = text.Substring(index + 1).Trim();
                    _options[key] = value;
                }
                else
                {
                    var key = text.Substring(1).Trim();
                    _options[key] = null;
                }
            }
        }
    }
}
