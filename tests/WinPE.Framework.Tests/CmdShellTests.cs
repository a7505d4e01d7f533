/*
 * Checks that CmdShell collects the output and errors of every command queued with ExecuteCommand,
 * while GetResult reports only the last command's exit code. A timed GetResult must still return
 * all of the output. A command that outlasts the timeout must give exit code -1 with the timeout
 * message as its errors.
 */
using System;
using WinPE.Framework.Helpers;
using WinPE.Framework.Properties;
using Xunit;

namespace WinPE.Framework.Tests
{
    public class CmdShellTests
    {
        [Fact]
        public void ResultHoldsTheOutputTheErrorsAndTheLastCommandsExitStatus()
        {
            var cmdShell = new CmdShell();
            cmdShell.ExecuteCommand("echo first line");
            // The second command writes to standard error and exits with 3, after a first command
            // that succeeded.
            cmdShell.ExecuteCommand("sh -c \"echo went wrong >&2; exit 3\"");

            var result = cmdShell.GetResult();

            Assert.Contains("first line", result.Output);
            Assert.Contains("went wrong", result.Errors);
            Assert.Equal(3, result.ExitCode);
        }

        [Fact]
        public void ResultWithATimeoutHoldsAllTheOutput()
        {
            var cmdShell = new CmdShell();
            cmdShell.ExecuteCommand("seq 5000");

            var result = cmdShell.GetResult(60);

            Assert.Equal(0, result.ExitCode);
            // Checking the final line shows that GetResult(60) returned only after the last of the
            // 5000 lines had been read.
            Assert.EndsWith(Environment.NewLine + "5000" + Environment.NewLine, result.Output);
        }

        [Fact]
        public void CommandStillRunningAfterTheTimeoutGivesTheTimeoutError()
        {
            var cmdShell = new CmdShell();
            cmdShell.ExecuteCommand("sleep 5");

            // The wait passed to GetResult is shorter than the command's sleep.
            var result = cmdShell.GetResult(1);

            Assert.Equal(-1, result.ExitCode);
            Assert.Equal(Resources.ErrorMessageTimeout, result.Errors);
        }
    }
}
