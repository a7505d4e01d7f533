using System;
using System.Diagnostics;
using System.Text;
using WinPE.Framework.Properties;

namespace WinPE.Framework.Helpers
{
    /// <summary>
    /// Instance CmdShell class
    /// </summary>
    public class CmdShell
    {
        #region Member Variables

        // Process instance
        private readonly Process m_Process;

        // Stores the standard output as a string
        private readonly StringBuilder standardOutputBuilder;

        // Stores the output of errors as a string
        private readonly StringBuilder standardErrorBuilder;

        #endregion

        #region Constructors

        /// <summary>
        /// Instantiates the worker process to run CMD commands with.
        /// </summary>
        public CmdShell()
        {
            this.standardOutputBuilder = new StringBuilder();
            this.standardErrorBuilder = new StringBuilder();

            // Initialize process information to execute on cmd shell
            ProcessStartInfo processInfo = new ProcessStartInfo("cmd.exe")
            {
                CreateNoWindow = true,
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardOutput = true,
                RedirectStandardInput = true
            };

            // Process.Start launches cmd here; the handlers below are added before any output is read.
            m_Process = Process.Start(processInfo);
            
            if (this.m_Process == null)
            {
                throw new ApplicationException("Cannot start commandline process");
            }

            // Handlers only receive data once BeginOutputReadLine/BeginErrorReadLine are called in
            // GetResult.
            this.m_Process.OutputDataReceived += (sender, args) =>
            {
                if (args.Data != null)
                {
                    this.standardOutputBuilder.AppendLine(args.Data);
                }
            };

            this.m_Process.ErrorDataReceived += (sender, args) =>
            {
                if (args.Data != null)
                {
                    this.standardErrorBuilder.AppendLine(args.Data);
                }
            };
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Instruct the process to execute a command
        /// </summary>
        /// <param name="cmd"></param>
        public void ExecuteCommand(string cmd)
        {
            // Commands queue on cmd's stdin and run in order; nothing is read until GetResult.
            m_Process.StandardInput.WriteLine(cmd);
        }

        /// <summary>
        /// Get the result of a given script/process and return it to the caller
        /// </summary>
        /// <param name="timeOutInSeconds">Time out in seconds</param>
        /// <returns>Result of the process execution</returns>
        public CmdResult GetResult(int timeOutInSeconds = 0) 
        {
            // Instruct the process to exit
            this.ExecuteCommand("exit");

            this.m_Process.BeginOutputReadLine();
            this.m_Process.BeginErrorReadLine();

            if (timeOutInSeconds > 0)
            {
                // 0 or less waits forever. On timeout cmd is ended and any output collected so far
                // is dropped.
                if (!this.m_Process.WaitForExit(timeOutInSeconds * 1000))
                {
                    this.m_Process.Kill();
                    this.m_Process.Close();
                    return new CmdResult(-1, string.Empty, Resources.ErrorMessageTimeout);
                }
                // The timed wait does not wait for the output handlers; this one does.
                this.m_Process.WaitForExit();
            }
            else
            {
                this.m_Process.WaitForExit();
            }

            var output = this.standardOutputBuilder.ToString();
            var errors = this.standardErrorBuilder.ToString();

            // ExitCode is cmd's own exit code, which after "exit" reflects the last command's
            // errorlevel.
            var result = new CmdResult(this.m_Process.ExitCode, output, errors);
            this.m_Process.Close();
            return result;
        }

        #endregion
    }   
}
