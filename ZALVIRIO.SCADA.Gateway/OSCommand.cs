/*
 * Runs an external program with both streams redirected and turns the exit code into either its
 * output or an error text. Execute gathers stdout and stderr. A program that cannot be started
 * maps to exit code -1, with the exception message as its error.
 */
using System;
using System.Diagnostics;

namespace ZALVIRIO.SCADA.Gateway
{
    /// <summary>
    /// 运行本机系统命令
    /// </summary>
    internal static class OSCommand
    {
        /// <summary>
        /// The command's output, or null when it cannot be started or fails.
        /// </summary>
        public static string Run(string fileName, string arguments)
        {
            // Any nonzero code, including the -1 of a failed start, yields null.
            return Execute(fileName, arguments, out var output, out _) == 0 ? output : null;
        }

        /// <summary>
        /// Null when the command succeeds, else its error text.
        /// </summary>
        public static string RunForError(string fileName, string arguments)
        {
            var code = Execute(fileName, arguments, out var output, out var error);
            // When stderr is blank, the message is built from the command line and stdout instead.
            return code == 0 ? null : string.IsNullOrWhiteSpace(error) ? fileName + " " + arguments + " 执行失败：" + output : error.Trim();
        }

        private static int Execute(string fileName, string arguments, out string output, out string error)
        {
            output = error = string.Empty;
            try
            {
                using (var process = Process.Start(new ProcessStartInfo(fileName, arguments)
                {
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false
                }))
                {
                    // Stderr is read asynchronously while stdout is read synchronously, so a child
                    // filling either pipe cannot block the other read.
                    var errorTask = process.StandardError.ReadToEndAsync();
                    output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    error = errorTask.Result;
                    return process.ExitCode;
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return -1;
            }
        }
    }
}
