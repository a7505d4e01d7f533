using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;

namespace WinPE.Framework.Helpers
{
    /// <summary>
    /// Queues PowerShell lines and runs them together in one runspace, so variables carry from
    /// one line to the next.
    /// </summary>
    public class PSShell
    {
        private readonly List<string> m_Commands = new List<string>();

        public void ExecuteCommand(string command)
        {
            m_Commands.Add(command);
        }

        /// <summary>
        /// Exit code 1 when the run had errors, else 0; the output is the results joined with
        /// nothing between them.
        /// </summary>
        public PSResult GetResult()
        {
            using (var powerShell = PowerShell.Create())
            {
                powerShell.AddScript(string.Join(Environment.NewLine, m_Commands));
                var results = powerShell.Invoke();
                var output = string.Concat(results.Select(result => result?.ToString()));
                var errors = string.Join(Environment.NewLine, powerShell.Streams.Error.Select(error => error.ToString()));

                return new PSResult(powerShell.HadErrors ? 1 : 0, output, errors, results);
            }
        }
    }
}
