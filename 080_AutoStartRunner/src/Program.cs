/*
 * Looks in the current directory for a bundled installer whose name starts with "MELLARIA" and, if
 * it is at least 50 MB, kills three running processes, runs the quiet uninstall command from the
 * registry, quietly installs the bundled package and then starts MELLARIARun.exe from the
 * installed folder. Every shell step goes through ExcuteCMD, which appends the command's console
 * output to the shared log. GetUninstallPath supplies the uninstall command. Successfully
 * launching MELLARIARun.exe and the two early exits return without writing anything; any other
 * ending writes the log to a timestamped .err file.
 */
namespace AutoStartRunner
{
    using Microsoft.Win32;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Text.RegularExpressions;

    internal class Program
    {
        /// <summary>
        /// Shared by Main and ExcuteCMD, so Main must create it before the first command runs.
        /// </summary>
        private static List<string> log;

        private static void Main(string[] args)
        {
            log = new List<string>();
            try
            {
                string defaultInstallerName = "";
                // The first matching file returned by GetFiles is used, and later matches are
                // ignored.
                foreach (var item in Directory.GetFiles(Environment.CurrentDirectory))
                {
                    var name = Path.GetFileName(item);
                    if (name.StartsWith("MELLARIA") && name.EndsWith(".exe"))
                    {
                        defaultInstallerName = item;
                        break;
                    }
                }

                //没有包裹默认安装程序
                if (string.IsNullOrEmpty(defaultInstallerName)) { return; }
                //包大小不足50M
                var file = new FileInfo(defaultInstallerName);
                // Integer division truncates, so 52,428,799 bytes gives 49 and exits, while
                // 52,428,800 bytes gives exactly 50 and continues.
                if (file.Length / 1024 / 1024 < 50) { return; }

                #region 关闭原有SMDC进程
                Console.WriteLine("正在关闭原有SMDC进程...");
                // The three taskkill commands are joined by newlines, so cmd reads and runs them
                // as three separate lines.
                var CloseProgramOperations = string.Format("{1}{0}{2}{0}{3}", Environment.NewLine,
                    "taskkill /im MELLARIADev.exe /f",
                    "taskkill /im MELLARIARun.exe /f",
                    "taskkill /im MELLARIAListener.exe /f");
                ExcuteCMD(CloseProgramOperations);

                #endregion

                #region 卸载SMDC
                Console.WriteLine("正在卸载SMDC...");
                var uninstallPath = GetUninstallPath();
                if (string.IsNullOrEmpty(uninstallPath))
                {
                    log.Add("Find uninstallString fail");
                }
                else
                {
                    // The uninstall string is passed to cmd unchanged and runs before the new
                    // installer.
                    ExcuteCMD(uninstallPath);
                }
                #endregion

                #region 安装SMDC
                Console.WriteLine("正在安装SMDC...");
                // Quoting the path keeps an installer path with spaces as a single argument.
                ExcuteCMD(string.Format("\"{0}\" /quiet", defaultInstallerName));
                string exePath = "";
                string installPath = Environment.Is64BitOperatingSystem ? "SOFTWARE\\WOW6432Node\\MELLARIA\\Capabilities" : "SOFTWARE\\MELLARIA\\Capabilities";
                var key = Registry.LocalMachine.OpenSubKey(installPath);
                if (key == null)
                {
                    var subKey = Registry.ClassesRoot.OpenSubKey("MELLARIA.ProjectFile\\shell\\open\\command", true);
                    if (subKey == null)
                    {
                        log.Add("注册表没有找到 MELLARIA.ProjectFile\\shell\\open\\command");
                    }
                    else
                    {
                        // Expects "command" to be a multi-string value and takes its first
                        // element; any other value type makes the cast throw, which the outer
                        // catch logs.
                        var command = Convert.ToString(((string[])subKey.GetValue("command"))[0]);
                        // Takes the text after a double quote up to the last "exe", so a command
                        // of "C:\A\B.exe" "%1" yields C:\A\B.exe.
                        exePath = Regex.Match(command, "(?<=\\\").*exe").Value;
                    }

                }
                else
                {
                    exePath = key.GetValue("Install").ToString();
                }
                #endregion
                // When no path was found exePath stays empty and GetDirectoryName returns null, so
                // this becomes "\MELLARIARun.exe", which File.Exists checks against the current
                // drive root.
                var todo = Path.GetDirectoryName(exePath) + "\\MELLARIARun.exe";
                // Launching and returning here skips the log file entirely.
                if (File.Exists(todo))
                {
                    Process.Start(todo);
                    return;
                }
                else
                {
                    log.Add("没有找到启动路径");
                }
            }
            catch (Exception ex)
            {
                log.Add(ex.ToString());
            }
            // Reached only when the run executable was not found or an exception was caught; the
            // file name follows the pattern yyyy_MM_dd HHmmssfff.err.
            File.WriteAllLines(DateTime.Now.ToString("yyyy_MM_dd HHmmssfff") + ".err", log);
        }

        private static void ExcuteCMD(string v)
        {
            var process = new Process();
            try
            {
                process.StartInfo.FileName = "cmd.exe";//确定程序名
                process.StartInfo.UseShellExecute = false;//关闭Shell的使用
                process.StartInfo.RedirectStandardInput = true;//重定向标准输入
                process.StartInfo.RedirectStandardOutput = true;//重定向标准输出
                process.StartInfo.RedirectStandardError = true;//重定向错误输出
                process.StartInfo.CreateNoWindow = true;//设置不显示窗口

                process.Start();

                // Appending "&exit" makes cmd quit after the command, so ReadToEnd below can
                // finish; with multi-line input it applies only to the last line.
                process.StandardInput.WriteLine(v + "&exit");

                process.StandardInput.AutoFlush = true;
                // Output is read fully before WaitForExit; standard error is redirected but never
                // read.
                var output = process.StandardOutput.ReadToEnd(); //输出窗口信息
                log.Add(output);

                process.WaitForExit();
                Console.WriteLine("操作成功");
            }
            catch (Exception)
            {
                // Any exception while starting or talking to cmd is logged together with the
                // command text.
                log.Add("执行命令： " + v + " 失败");
                Console.WriteLine("操作失败");
            }
            finally
            {
                process.Close();
            }
        }

        /// <summary>
        /// 获取SMDC卸载器的路径
        /// </summary>
        private static string GetUninstallPath()
        {
            // Uses the same 32-bit registry view as the install lookup in Main.
            string registryPath = Environment.Is64BitOperatingSystem ?
                "SOFTWARE\\WOW6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall" :
                "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall";
            string path = "";
            try
            {
                var key = Registry.LocalMachine.OpenSubKey(registryPath);
                // A missing Uninstall key makes key null, and the resulting exception is
                // swallowed.
                foreach (var item in key.GetSubKeyNames())
                {
                    var subItem = key.OpenSubKey(item);
                    var displayName = subItem.GetValue("DisplayName");
                    // The first entry whose DisplayName starts with "MELLARIA" and has a
                    // QuietUninstallString wins; matching entries without one are skipped.
                    if (displayName != null && displayName.ToString().StartsWith("MELLARIA"))
                    {
                        var uninstallString = subItem.GetValue("QuietUninstallString");
                        if (uninstallString != null)
                        {
                            path = uninstallString.ToString();
                            break;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            // Returns an empty string when no entry matched or the lookup failed.
            return path;
        }

    }
}
