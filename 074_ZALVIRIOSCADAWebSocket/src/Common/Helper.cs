/*
 * Builds file-system paths for the HMI: the images and views folders under a project's directory,
 * and the root folder under the process's current working directory.
 */
using System;
using System.IO;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Log;

namespace ZALVIRIO.SCADA.WebSocket.Common
{
    public static class Helper
    {
        public static String GetImagesDir(IProject project)
        {
            return Path.Combine(project.ProjectDir, NameHelper.ImagesDir);
        }

        public static string GetViewDir(IProject project)
        {
            return Path.Combine(project.ProjectDir, NameHelper.ViewsDir);
        }

        public static string GetRootDir()
        {
            return Path.Combine(Environment.CurrentDirectory, NameHelper.RootDir);
        }
    }
}
