/*
 * Drives diskpart.exe to wipe a disk and turn it into one active FAT32 partition with a chosen
 * drive letter. PrepareUSB builds a script, strips its indentation and writes it line by line to
 * diskpart's standard input. Run starts the process and collects stdout and stderr asynchronously
 * into the shared builders. WaitForResult waits and packages the collected text, and CheckResults
 * then confirms that every expected diskpart success message appeared. Run must set m_Process
 * before any commands are written or results are awaited.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using WinPE.Framework.Logging;

namespace WinPE.Framework.Helpers
{
    public class DiskpartHelper
    {
        private readonly string m_scriptFile;
        private Process m_Process;
        private readonly StringBuilder m_standardOutputBuilder;
        private readonly StringBuilder m_standardErrorBuilder;

        public DiskpartHelper()
        {
            m_standardOutputBuilder = new StringBuilder();
            m_standardErrorBuilder = new StringBuilder();
            // Unique temp-folder path for a diskpart script file, which the finalizer tries to
            // delete.
            m_scriptFile = Path.GetTempPath() + Guid.NewGuid() + ".txt";
        }

        /// <summary>
        /// Runs on the finalizer thread; m_Process is null if no command ever ran.
        /// </summary>
        ~DiskpartHelper()
        {
            // Closing releases the process handle. File.Delete does not throw for a file that does
            // not exist, and other IO failures are only logged.
            m_Process?.Close();
            try
            {
                File.Delete(m_scriptFile);
            }
            catch (IOException ex)
            {
               Logger.Instance().LogException(ex);
            }
        }

        public CmdResult PrepareUSB(uint diskNum, string driveLetter, int driveSizeInMegabytes)
        {
            var maxPartitionSize = 32 * 1024; // windows disk format limitation (32GB)
            // The 32768 MB cap is applied first and then two megabytes are taken off, so 16000
            // gives a 15998 MB partition and 64000 gives 32766. The clean step erases the
            // partitions of the selected disk, so diskNum must be the intended disk.
            var diskpartCommandFormatter = $@"select disk={diskNum}
                clean
                convert MBR
                create partition primary size={(driveSizeInMegabytes > maxPartitionSize ? maxPartitionSize : driveSizeInMegabytes) - 2}
                select partition=1
                active
                format quick fs=fat32 label=""Windows PE""
                assign letter={driveLetter}
                exit";

            // The verbatim string keeps the source indentation, so leading whitespace is removed
            // to make each line start with the command itself.
            var diskpartCommand = StripLeadingWhitespace(diskpartCommandFormatter);

            // The script ends with exit, so diskpart terminates after the last command and the
            // wait below can finish.
            RunCommands(new List<string>(diskpartCommand.Split(new[] {Environment.NewLine}, StringSplitOptions.None)));
            // Waits up to 20 minutes.
            var result = WaitForResult(20);

            // A zero exit code alone is not trusted: if any expected message is missing, the code
            // becomes -1. A non-zero code from diskpart passes through unchanged.
            if (!CheckResults(result, diskNum) && result.ExitCode == 0)
            {
                result.ExitCode = -1;
            }

            return result;
        }

        /// <summary>
        /// Minutes are converted to milliseconds, so 20 gives 1,200,000, and zero or less waits
        /// without limit. On timeout it returns -1 with empty output and the timeout message.
        /// </summary>
        private CmdResult WaitForResult(int timeOutInMinutes = 0)
        {
            if (timeOutInMinutes > 0)
            {
                if (!this.m_Process.WaitForExit(60000 * timeOutInMinutes))
                {
                    return new CmdResult(-1, string.Empty, Properties.Resources.ErrorMessageTimeout);
                }
                // The timed wait does not wait for the output handlers; this one does.
                this.m_Process.WaitForExit();
            }
            else
            {
                this.m_Process.WaitForExit();
            }

            var output = this.m_standardOutputBuilder.ToString();
            var errors = this.m_standardErrorBuilder.ToString();

            return new CmdResult(this.m_Process.ExitCode, output, errors);
        }

        private void RunScript(string scriptFile)
        {
            // Runs diskpart on a script file through its /s switch instead of piping commands.
            var processInfo = new ProcessStartInfo(Environment.SystemDirectory + @"\diskpart.exe", "/s " + scriptFile)
            {
                CreateNoWindow = true,
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardOutput = true,
                RedirectStandardInput = true
            };

            Run(processInfo);
        }

        private void RunCommands(List<string> commands)
        {
            ProcessStartInfo processInfo = new ProcessStartInfo(Environment.SystemDirectory + @"\diskpart.exe")
            {
                CreateNoWindow = true,
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardOutput = true,
                RedirectStandardInput = true
            };

            Run(processInfo);

            foreach (var commandLine in commands)
            {
                // Because Run set AutoFlush, each line reaches diskpart as soon as it is written.
                m_Process.StandardInput.WriteLine(commandLine);
            }
        }

        /// <summary>
        /// Replaces m_Process with the new process. The handlers append only non-null lines, since
        /// null Data marks the end of a stream. They are attached before the asynchronous reads
        /// begin, so no line is missed.
        /// </summary>
        private void Run(ProcessStartInfo processInfo)
        {
            m_Process = Process.Start(processInfo);

            if (m_Process == null)
            {
                throw new ApplicationException("Cannot start diskpart process");
            }
            
            m_Process.OutputDataReceived += (sender, args) =>
            {
                if (args.Data != null)
                {
                    m_standardOutputBuilder.AppendLine(args.Data);
                }
            };

            m_Process.ErrorDataReceived += (sender, args) =>
            {
                if (args.Data != null)
                {
                    m_standardErrorBuilder.AppendLine(args.Data);
                }
            };
               
            m_Process.StandardInput.AutoFlush = true;

            m_Process.BeginOutputReadLine();
            m_Process.BeginErrorReadLine();
        }

#region Validation

        private bool CheckOutput(CmdResult result, string stringToFind)
        {
            // Splitting on the CR and LF characters separately leaves empty entries between them,
            // and these never match a non-empty search text.
            var lines = result.Output.Split(Environment.NewLine.ToCharArray());
            // Matches if any line contains the text, ignoring case.
            return Array.Find(lines, line => line.IndexOf(stringToFind, StringComparison.OrdinalIgnoreCase) >= 0) != null;
        }

        /// <summary>
        /// Success needs exit code zero plus the diskpart banner and one confirmation line for each
        /// of the eight script steps before exit.
        /// </summary>
        private bool CheckResults(CmdResult result, uint diskNum)
        {
            if (result.ExitCode != 0)
            {
                return false;
            }

            if (   !CheckOutput(result, "Microsoft DiskPart")
                || !CheckOutput(result, "Disk " + diskNum + " is now the selected disk.")
                || !CheckOutput(result, "DiskPart succeeded in cleaning the disk.")
                || !CheckOutput(result, "DiskPart successfully converted the selected disk to MBR format.")
                || !CheckOutput(result, "DiskPart succeeded in creating the specified partition.")
                || !CheckOutput(result, "Partition 1 is now the selected partition.")
                || !CheckOutput(result, "DiskPart marked the current partition as active.")
                || !CheckOutput(result, "DiskPart successfully formatted the volume.")
                || !CheckOutput(result, "DiskPart successfully assigned the drive letter or mount point.")
            )
            {
                return false;
            }

            return true;
        }

        #endregion

        /// <summary>
        /// In multiline mode ^ matches at every line start, and because \s includes line breaks,
        /// blank lines are removed too.
        /// </summary>
        private string StripLeadingWhitespace(string input)
        {
            var pattern = @"^\s+";
            return Regex.Replace(input, pattern, string.Empty, RegexOptions.Multiline);
        }
    }
}
