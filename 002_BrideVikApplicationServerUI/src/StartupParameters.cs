using System;
using System.Collections.Generic;
using System.Linq;
using BrideVik.CommandLineHandling;

namespace BrideVik.ApplicationServer.UI
{
    /// <summary>
    /// The App Manager's command line. Switches start with "/" (as the service's logon entry
    /// "/nowindow" and the elevated restart "/startservice" write them) or "-":
    /// /nowindow (tray icon only), /appmode (host the configuration in-process instead of talking
    /// to the service), /webserviceurl URL (base address of the web API), and one admin command:
    /// /startservice, /stopservice or /uninstalldata.
    /// </summary>
    public sealed class StartupParameters
    {
        private static readonly string[] AdminCommands = { "startservice", "stopservice", "uninstalldata" };

        public StartupParameters()
            : this(Environment.GetCommandLineArgs().Skip(1))
        {
        }

        public StartupParameters(IEnumerable<string> args)
        {
            var switches = new CommandLineSwitches(args.Select(a => a != null && a.StartsWith("/", StringComparison.Ordinal) ? "-" + a.Substring(1) : a));
            NoWindow = switches.HasSwitch("nowindow");
            IsAppMode = switches.HasSwitch("appmode");
            WebServiceUrl = switches.GetSwitchValueOrNull("webserviceurl");
            AdminCommand = AdminCommands.FirstOrDefault(switches.HasSwitch);
        }

        public bool NoWindow { get; }

        public bool IsAppMode { get; }

        public string WebServiceUrl { get; }

        /// <summary>The admin command without its slash, or null.</summary>
        public string AdminCommand { get; }
    }
}
