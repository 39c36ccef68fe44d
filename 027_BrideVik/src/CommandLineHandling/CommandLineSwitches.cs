/*
 * Parses command-line tokens into name/value switches and answers case-insensitive lookups on
 * them. The string-list constructor takes tokens from the front of a working copy. A token
 * starting with "-" becomes a switch, and the token right after it becomes that switch's value
 * only when it is non-empty and is not itself a switch. GetCommandLineArgs turns the stored
 * switches back into one argument string and quotes each value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrideVik.CommandLineHandling
{
    public class CommandLineSwitch
    {
        public string SwitchName { get; }
        public string Value { get; }

        public CommandLineSwitch(string switchName, string value = null)
        {
            SwitchName = switchName ?? throw new ArgumentNullException(nameof(switchName));
            Value = value;
        }
    }

    public sealed class CommandLineSwitches
    {
        private readonly List<CommandLineSwitch> m_Switches;

        public CommandLineSwitches(IEnumerable<CommandLineSwitch> switches)
        {
            m_Switches = new List<CommandLineSwitch>(switches);
        }

        /// <summary>
        /// Example: ["-mode", "\"fast run\"", "stray", "-v"] yields mode = fast run and v with a
        /// null value. "stray" is consumed by the loop and dropped because it neither starts with
        /// "-" nor follows a switch.
        /// </summary>
        public CommandLineSwitches(IEnumerable<string> commandLineArgs)
        {
            m_Switches = new List<CommandLineSwitch>();
            var args = new List<string>(commandLineArgs);
            while (args.Count > 0)
            {
                var arg = ConsumeNextArgFromList(args);
                if(IsSwitch(arg))
                {
                    var switchName = GetSwitchName(arg);
                    string value = null;
                    // GetNextArgFromList only peeks, so a token that is not a value stays in the
                    // list for the next loop pass. At the end of the list it returns null, which
                    // IsValue treats as no value.
                    if(IsValue(GetNextArgFromList(args)))
                    {
                        value = UnescapeSwitchValue(ConsumeNextArgFromList(args));
                    }
                    m_Switches.Add(new CommandLineSwitch(switchName, value));
                }
            }
        }

        public bool HasSwitch(string switchName)
        {
            return GetSwitchOrNull(switchName) != null;
        }

        public string GetSwitchValueOrNull(string switchName)
        {
            return GetSwitchOrNull(switchName)?.Value;
        }

        private CommandLineSwitch GetSwitchOrNull(string switchName)
        {
            // With duplicate names the first switch added wins, and "-Verbose" matches a lookup
            // for "verbose".
            return m_Switches.FirstOrDefault(a => string.Compare(a.SwitchName, switchName, StringComparison.InvariantCultureIgnoreCase) == 0);
        }

        private bool IsValue(string arg)
        {
            if(string.IsNullOrEmpty(arg))
            {
                return false;
            }
            return IsSwitch(arg) == false;
        }

        private string GetNextArgFromList(List<string> args)
        {
            if (args.Count > 0)
            {
                return args[0];
            }
            return null;
        }

        private static bool IsSwitch(string s)
        {
            return s.StartsWith("-", StringComparison.InvariantCulture);
        }

        private static string GetSwitchName(string s)
        {
            // A lone "-" has no name after the dash, so it is returned unchanged and stored as the
            // switch name "-".
            if(s.Length <= 1)
            {
                return s;
            }
            return s.Substring(1);
        }

        private static string ConsumeNextArgFromList(List<string> args)
        {
            var next = args[0];
            args.RemoveAt(0);
            return next;
        }

        private string UnescapeSwitchValue(string arg)
        {
            // One leading and one trailing double quote are removed independently, so "\"a b\""
            // becomes "a b" and "\"a b" becomes "a b". A one-character value such as "\"" is
            // returned as is.
            if(arg.Length > 1)
            {
                if (arg.StartsWith("\""))
                {
                    arg = arg.Substring(1);
                }
                if (arg.EndsWith("\""))
                {
                    arg = arg.Substring(0, arg.Length - 1);
                }
            }
            return arg;
        }


        public string GetCommandLineArgs()
        {
            var args = new List<string>();
            foreach (var commandLineSwitch in m_Switches)
            {
                args.Add("-" + commandLineSwitch.SwitchName);
                // A switch with a null or empty value is written as the bare "-name", so an empty
                // value reads back as null after a round trip.
                if (!string.IsNullOrEmpty(commandLineSwitch.Value))
                {
                    args.Add("\"" + commandLineSwitch.Value + "\"");
                }
            }
            return string.Join(" ", args);
        }
    }
}
