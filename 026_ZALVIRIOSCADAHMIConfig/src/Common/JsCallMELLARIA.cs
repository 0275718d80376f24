/*
 * Handles calls from the HMI editor page that need the host: saving drawings, flagging changes,
 * looking up permissions, topic variables and recipe names, storing images and exporting pictures.
 * InvokeMELLARIA routes five command names to their handlers. Save, SaveAll and CopyImage are
 * called directly. Replies go back as JSON strings or null. Work that touches WPF objects or shows
 * dialogs is marshalled onto the application Dispatcher, because these calls arrive from the
 * browser side. Exceptions that escape a handler reach InvokeMELLARIA, which shows them in the
 * workbench.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.HMIConfig.Common;
using ZALVIRIO.SCADA.HMIConfig.View;
using Newtonsoft.Json;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.Common.Log;

using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.IOCore;
using ZALVIRIO.SCADA.UICore.Command;
using ZALVIRIO.SCADA.UICore.Workbench;

using ZALVIRIO.SCADA.HMIConfig.ViewModel;


namespace ZALVIRIO.SCADA.HMIConfig.Common
{
    public class JsCallMELLARIA
    {
        /// <summary>
        /// The view gives access to the currently open tree node and the main view model that
        /// tracks the modified state.
        /// </summary>
        private readonly HMIConfigView _hmiConfigView;

        public JsCallMELLARIA(HMIConfigView hmiConfigView)
        {
            _hmiConfigView = hmiConfigView;
        }

        /// <summary>
        /// A null argument returns without saving. After saving into the current node, if there is
        /// one, the modified flag is recomputed over every node, so it stays set while any node in
        /// HMITreeNodeViewModels still has non-null SvgContent.
        /// </summary>
        public void Save(object svgContent)
        {
            string content = svgContent?.ToString();
            if (content == null)
            {
                return;
            }
            _hmiConfigView.HMITreeNodeViewModel?.Save(content);
            _hmiConfigView.HMIMainViewModel.SetModify(_hmiConfigView.HMIMainViewModel.HMITreeNodeViewModels.Any(n=>n.SvgContent!=null));
        }

        /// <summary>
        /// The argument only decides whether to proceed: null returns at once, and otherwise the
        /// main view model saves the whole model without using the passed text.
        /// </summary>
        public void SaveAll(object svgContent)
        {
            string content = svgContent?.ToString();
            if (content == null)
            {
                return;
            }
            _hmiConfigView.HMIMainViewModel.SaveModel();
        }

        public object GetAllPermissions()
        {
            object result = null;

            try
            {
                IEnumerable<Dictionary<string, object>> data = null;
                // Dispatcher.Invoke runs the lambda synchronously on the UI thread, so data is
                // assigned by the time the result object is built.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    data = UICmdContainer.GetInstance().GetDevCmd<IPermissionDevCmd>().GetAllPermissions();
                });

                // Serializes to {"success":true,"data":[...]} on success or {"success":false}
                // after a logged failure.
                result = new {success = true, data = data};
            }
            catch (Exception e)
            {
                Logger.WarnException(e);
                result = new {success = false};
            }
            return JsonConvert.SerializeObject(result);
        }

        public object GetTopicVariables(object data0, object data1)
        {
            try
            {
                // data0 "models" lists IO entities and ignores data1. Any other value treats data1
                // as a name. Names starting with "IO" are searched through IOCommand and all
                // others through TagCommand, both with fixed arguments 0 and 1000. A null
                // argument, a missing command object or any exception gives null, because the
                // empty catch swallows everything.
                if (data0.ToString() == "models")
                {
                    if (ServerHostManager.GetServerHost().Project.Objects["IOCommand"] is IOCommand ioCommand)
                    {
                        return JsonHelper.JsonSerialize(ioCommand.SearchEntities());
                    }
                }
                else
                {
                    string departmentName = data1.ToString();
                    if (departmentName.StartsWith("IO"))
                    {
                        if (ServerHostManager.GetServerHost().Project.Objects["IOCommand"] is IOCommand ioCommand)
                        {
                            return JsonHelper.JsonSerialize(ioCommand.SearchProperties(departmentName, 0, 1000));
                        }
                    }
                    else if (ServerHostManager.GetServerHost().Project.Objects["TagCommand"] is Tag.TagCommand
                        tagCommand)
                    {
                        return JsonHelper.JsonSerialize(tagCommand.SearchProperties(departmentName, 0, 1000));
                    }
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        public object NotifyChanged(bool isModify)
        {
            _hmiConfigView.HMIMainViewModel.SetModify(isModify);
            return null;
        }

        /// <summary>
        /// Null or empty input returns false. Otherwise the image is written to the project's
        /// images folder, which is created if needed, under imageName, replacing any existing file.
        /// Failures are logged and return false.
        /// </summary>
        internal bool CopyImage(object base64String, object imageName)
        {
            if (base64String == null)
            {
                return false;
            }
            string base64 = base64String.ToString();
            if (string.IsNullOrEmpty(base64))
            {
                return false;
            }
            bool isSuccess = false;
            try
            {
                string imageDir = ServerHostManager.GetServerHost().Project.ProjectDir + "\\images";
                if (!Directory.Exists(imageDir))
                {
                    Directory.CreateDirectory(imageDir);
                }
                // Everything up to the first comma is dropped, so "data:image/png;base64,XXXX"
                // decodes only "XXXX". With no comma, IndexOf returns -1 and the whole string is
                // decoded.
                MemoryStream iStream = new MemoryStream(Convert.FromBase64String(base64.Trim().Substring(base64.IndexOf(",") + 1)));
                FileStream oFile = new FileStream(imageDir + "\\" + imageName.ToString(), FileMode.Create, FileAccess.Write);
                byte[] data = iStream.ToArray();
                oFile.Write(data, 0, data.Length);
                oFile.Close();

                isSuccess = true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
            }
            return isSuccess;
        }

        /// <summary>
        /// Expects a dictionary with exportWindowName, datauri and type. Any other shape does
        /// nothing. A missing key throws, and InvokeMELLARIA reports it.
        /// </summary>
        public object ExportSvg(object data)
        {
            if (data is Dictionary<string, object> exportInfo)
            {
                string exportWindowName = Convert.ToString(exportInfo["exportWindowName"]);
                string datauri = Convert.ToString(exportInfo["datauri"]);
                // The lowercased type builds the dialog filter. For example, "PNG" gives the
                // filter "图片(*.png)|*.png".
                string type = Convert.ToString(exportInfo["type"]).ToLowerInvariant();

                datauri = datauri.Substring(datauri.IndexOf(",") + 1);

                // The save dialog has to run on the UI thread. Invoke blocks until it closes.
                // Decoding happens only after the user confirms, and a FormatException from bad
                // base64 passes back through Invoke to InvokeMELLARIA.
                Application.Current.Dispatcher.Invoke(() =>
                {
                var dialog = new SaveFileDialog
                {
                    InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory),
                    Filter = "图片(*."+type+")|*."+type,
                    FileName = exportWindowName
                };
                if (dialog.ShowDialog() == true)
                {
                    byte[] bytes = Convert.FromBase64String(datauri);
                    File.WriteAllBytes(dialog.FileName, bytes);
                }
                });
            }

            return null;
        }

        /// <summary>
        /// The recipe object's public parameterless GetRecipeNames is called through reflection and
        /// its result is serialized. A missing RecipeCommand gives "[]". A missing method makes
        /// GetMethod return null, and the resulting exception is logged and also gives "[]".
        /// </summary>
        public string GetRecipeNames()
        {
            try
            {
                IBaseObject recipeObj;
                if (ServerHostManager.GetServerHost().Project.Objects.TryGetValue("RecipeCommand", out recipeObj))
                {
                    return JsonConvert.SerializeObject(recipeObj.GetType().GetMethod("GetRecipeNames").Invoke(recipeObj, null));
                }
                else
                {
                    return "[]";
                }
            }
            catch (Exception e)
            {
                Logger.WarnException(e);
                return "[]";
            }
        }

        /// <summary>
        /// Command names match case-insensitively. Unknown names are logged and return null. Any
        /// exception is shown in the workbench and also yields null, so the page cannot tell a
        /// failure from an empty reply.
        /// </summary>
        public object InvokeMELLARIA(string methodName, object data0, object data1)
        {
            try
            {
                switch (methodName.ToLowerInvariant())
                {
                    case "getpermissions":
                        return GetAllPermissions();
                    case "gettopicvariables":
                        return GetTopicVariables(data0, data1);
                    case "getrecipenames":
                        return GetRecipeNames();
                    case "notifychanged":
                        return NotifyChanged(Convert.ToBoolean(data0));
                    case "export":
                        return ExportSvg(data0);
                    default:
                        Logger.Warn("HMI开发时未发现方法" + methodName);
                        break;
                }
            }
            catch (Exception e)
            {
                ScadaWorkbenchManager.ShowException(e);
            }
            return null;
        }
    }
}
