using System.Collections.ObjectModel;
using System.Management.Automation;

namespace WinPE.Framework.Helpers
{
    // Used to encapsulate the results of a CmdShell or PSHost execution
    public class CmdResult
    {
        // Gets or sets the exit code of the process being executed
        public int ExitCode { get; set; }

        // Stores the output of the console as a string
        public string Output { get; set; }

        // Stores the output of errors as a string
        public string Errors { get; set; }

        /// <summary>
        /// Plain holder; an ExitCode of -1 is also used for timeouts by the shell helpers.
        /// </summary>
        public CmdResult(int exitCode, string output, string errors)
        {
            this.ExitCode = exitCode;
            this.Output = output;
            this.Errors = errors;
        }
    }

    // Used to encapsulate the results of a PSHost instance
    public class PSResult : CmdResult
    {
        // Contains a collection of PSObjects for values that are returned
        // as a result of running the PowerShell command/script
        public Collection<PSObject> Results { get; set; }

        /// <summary>
        /// Same fields as CmdResult plus the objects a PowerShell run returned.
        /// </summary>
        public PSResult(
            int exitCode,
            string output,
            string errors,
            Collection<PSObject> results)
            : base(exitCode, output, errors)
        {
            this.Results = results;
        }
    }
}
