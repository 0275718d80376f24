/*
 * Edits one OPC UA server address point. It loads and saves the point's data type on top of the
 * base topic item, and it clones the point into a new OPCUAServerAddrItem. When a tag is selected,
 * the inherited AfterSelectTagEventHandler event runs a handler that looks up the tag path among
 * the reference objects returned by IReferenceAccess. From the matching object, the handler sets
 * DataType to a TypeCode name and narrows the read/write choices in DicRWMode to that object's own
 * mode. When the path has no match, DataType falls back to String and all three read/write modes
 * are offered again.
 */
using ZALVIRIO.SCADA.Common.Diapatcher;
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.DataService;
using ZALVIRIO.SCADA.DataService.OPCUAServer;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICommon.WindowManage;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using System;
using System.ComponentModel.DataAnnotations;


namespace ZALVIRIO.SCADA.DataServiceConfig.ViewModel
{
    /// <summary>
    /// OPCUAServer点视图模型
    /// </summary>
    public class OPCUAServerAddrItemViewModel : TopicItemViewModel
    {
        #region 属性
        #region 模板名称
        /// <summary>
        /// 模板名称
        /// </summary>
        public string TemplateName { get; set; }

        #endregion

        #region 通道配置
        /// <summary>
        /// 通道配置
        /// </summary>
        public string DispatchConfig { get; set; }
        #endregion

        #region 数据类型
        /// <summary>
        /// 数据类型
        /// </summary>
        public string DataType { get; set; }
        #endregion
        #endregion

        #region 构造函数
        /// <summary>
        /// Subscribing here ties every later tag selection to the type and read/write derivation
        /// done by the handler below.
        /// </summary>
        public OPCUAServerAddrItemViewModel(OPCUAServerAddrItemsViewModel itemsViewModel, OPCUAServerAddrItem item) : base(itemsViewModel, item)
        {
            AfterSelectTagEventHandler += OPCUAServerAddrItemViewModel_AfterSelectTagEventHandler;
        }
        #endregion

        #region 方法

        #region 加载视图模型
        public override void LoadModel()
        {
            // The base LoadModel works on Model, so an empty OPCUAServerAddrItem is created first
            // when none was supplied. In that case the cast two lines down reads DataType from the
            // new empty item.
            if (Model == null) Model = new OPCUAServerAddrItem();
            base.LoadModel();
            DataType = (Model as OPCUAServerAddrItem).DataType;
        }
        #endregion
        #region 保存视图模型
        public override void SaveModel()
        {
            // As in LoadModel, a missing model is replaced by an empty one before the base class
            // writes into it.
            if (Model == null) Model = new OPCUAServerAddrItem();
            base.SaveModel();
            // This runs after base.SaveModel on every save, so whatever dispatcher pattern Setting
            // held before is replaced by ZALVIRIODictionaryId.
            Setting.DispatcherPattern = DispatcherPattern.ZALVIRIODictionaryId;
            (Model as OPCUAServerAddrItem).DataType = DataType;
        }

        #endregion
        #region 克隆对象
        /// <summary>
        /// 克隆对象
        /// </summary>
        /// <returns></returns>
        public override TopicItem Clone()
        {
            // A fresh DispatcherSetting is filled through Setting.Clone, and that new instance,
            // not Setting itself, is handed to the cloned item.
            DispatcherSetting setting = new DispatcherSetting();
            Setting.Clone(setting);
            // The clone carries name, description, read/write mode and dispatcher setting.
            // DataType is copied as well; TemplateName and DispatchConfig are not copied.
            OPCUAServerAddrItem item = new OPCUAServerAddrItem()
            {
                Name = Name,
                Description = Description,
                RWModel = RWModeSelectValue,
                DataType = DataType,
                DispatcherConfig = setting
            };
            return item;
        }
        #endregion

        #region 选择的数据项事件
        private void OPCUAServerAddrItemViewModel_AfterSelectTagEventHandler(object sender, EventArgs e)
        {
            //根据TagPath绑定到数据对象，设置数据类型
            var allRefObjDic = ScadaWindowManager.GetInstance<IReferenceAccess>().GetAllRefObjects();
            // Any of these four cases resets the read/write choices and types the point as String:
            // a blank path, no reference objects, an empty dictionary, or a path not found in it.
            // Example: clearing the tag selection leaves TagPath empty, so DataType becomes
            // "String".
            if (string.IsNullOrEmpty(TagPath) || allRefObjDic == null || allRefObjDic.Count <= 0 || (!allRefObjDic.ContainsKey(TagPath)))
            {
                RecoveryAllReadWriteMode();
                DataType = TypeCode.String.ToString();
                return;
            }
            // The object is read dynamically because it may be a BaseObject exposing ClassType, or
            // another type exposing DataTypeText.
            dynamic refObj = allRefObjDic[TagPath];
            try
            {
                var obj = refObj as BaseObject;
                if (obj != null)
                {
                    DataType = GetDataTypeFromClassType(obj.ClassType);
                }
                else
                {
                    // This member is resolved at run time. If the object has no DataTypeText, the
                    // binder throws, the catch below logs the exception, and DataType keeps its
                    // previous value.
                    DataType = GetDataTypeFromDataTypeText(refObj.DataTypeText);
                }
            }
            catch (Exception ex)
            {
                Logger.Trace(ex.Message + "\r\n" + ex.StackTrace);
            }
            // This runs even when the type lookup failed, so the read/write choices still follow
            // the selected object.
            HandleReadWriteMode(refObj);

        }
        #endregion
        #region 根据模型类型获取类型字符串
        /// <summary>
        /// 根据模型类型获取类型字符串
        /// </summary>
        /// <param name="classType"></param>
        /// <returns></returns>
        private string GetDataTypeFromClassType(string classType)
        {
            string dataTypeText = TypeCode.String.ToString();
            if (string.IsNullOrEmpty(classType))
            {
                return dataTypeText;
            }

            // IOTAG is tested before TAG because TAG is a substring of IOTAG. Stripping only TAG
            // from "BOOLIOTAG" would leave "BOOLIO", which falls to the String default. Example:
            // "BoolIOTag" becomes "BOOL", which then maps to "Boolean".
            if (classType.ToUpper().Contains("IOTAG"))
            {
                classType = classType.ToUpper().Replace("IOTAG", "");
            }
            else if (classType.ToUpper().Contains("TAG"))
            {
                // Replace removes every occurrence, so "Int32Tag" becomes "INT32", which maps to
                // "Int32".
                classType = classType.ToUpper().Replace("TAG", "");
            }

            dataTypeText = GetDataTypeFromDataTypeText(classType);
            return dataTypeText;
        }
        #endregion

        #region 根据标签数据类型获取类型字符串
        /// <summary>
        /// 根据标签数据类型获取类型字符串
        /// </summary>
        /// <param name="dataTypeText"></param>
        /// <returns></returns>
        private string GetDataTypeFromDataTypeText(string dataTypeText)
        {

            string dataType = TypeCode.String.ToString();
            if (string.IsNullOrEmpty(dataTypeText))
            {
                return dataType;
            }
            else
            {
                // Matching ignores case and surrounding blanks; for example " Float " maps to
                // "Single". Names without a case here, such as "int" or "short", fall to the
                // String default, and "dynamic" maps to String explicitly.
                switch (dataTypeText.Trim().ToLower())
                {
                    case "bool":
                        dataType = TypeCode.Boolean.ToString();
                        break;
                    case "boolean":
                        dataType = TypeCode.Boolean.ToString();
                        break;
                    case "string":
                        dataType = TypeCode.String.ToString();
                        break;
                    case "ulong":
                        dataType = TypeCode.UInt64.ToString();
                        break;
                    case "long":
                        dataType = TypeCode.Int64.ToString();
                        break;
                    case "double":
                        dataType = TypeCode.Double.ToString();
                        break;
                    case "sbyte":
                        dataType = TypeCode.SByte.ToString();
                        break;
                    case "byte":
                        dataType = TypeCode.Byte.ToString();
                        break;
                    case "int16":
                        dataType = TypeCode.Int16.ToString();
                        break;
                    case "uint16":
                        dataType = TypeCode.UInt16.ToString();
                        break;
                    case "int32":
                        dataType = TypeCode.Int32.ToString();
                        break;
                    case "uint32":
                        dataType = TypeCode.UInt32.ToString();
                        break;
                    case "float":
                        dataType = TypeCode.Single.ToString();
                        break;
                    case "datetime":
                        dataType = TypeCode.DateTime.ToString();
                        break;
                    case "dynamic":
                        dataType = TypeCode.String.ToString();
                        break;
                    default:
                        dataType = TypeCode.String.ToString();
                        break;
                }
            }

            return dataType;
        }
        #endregion

        #region 根据点位读写属性处理读写模式
        /// <summary>
        /// 根据点位读写属性处理读写模式
        /// </summary>
        /// <param name="item"></param>
        private void HandleReadWriteMode(dynamic item)
        {
            try
            {
                string readWriteMode = string.Empty;
                if (item is BaseObject)
                {
                    // For a BaseObject, the numeric ReadWriteMode is cast to the ReadWriteMode
                    // enum so its name can be compared with the strings below. Other objects
                    // supply the name directly as text.
                    readWriteMode = ((ReadWriteMode)item.ReadWriteMode).ToString();
                }
                else
                {
                    readWriteMode = item.ReadWriteModeText;
                }

                switch (readWriteMode)
                {
                    // A read-only or write-only point leaves exactly one option in DicRWMode and
                    // selects it, so only the tag's own mode can be picked.
                    case "ReadOnly":
                        DicRWMode.Clear();
                        DicRWMode.Add("ReadOnly", "ReadOnly");
                        RWModeSelectValue = "ReadOnly";
                        RWModeText = "ReadOnly";
                        break;
                    case "WriteOnly":
                        DicRWMode.Clear();
                        DicRWMode.Add("WriteOnly", "WriteOnly");
                        RWModeSelectValue = "WriteOnly";
                        RWModeText = "WriteOnly";
                        break;
                    // ReadWrite, an unrecognised text, or null all restore the three options
                    // without changing the current selection.
                    default:
                        RecoveryAllReadWriteMode();
                        break;
                }
            }
            catch (Exception)
            {
                // A missing member on the dynamic object or a failed enum cast lands here, and it
                // also restores the full option set.
                RecoveryAllReadWriteMode();
            }
        }
        #endregion

        #region 恢复所有读写属性
        /// <summary>
        /// 恢复所有读写属性
        /// </summary>
        private void RecoveryAllReadWriteMode()
        {
            // The old dictionary is emptied before being replaced, so anything still holding the
            // old instance sees no options. The new instance always holds all three modes.
            DicRWMode?.Clear();
            DicRWMode = new System.Collections.Generic.Dictionary<string, string>
            {
              {"ReadOnly","ReadOnly" },
              {"WriteOnly","WriteOnly" },
              {"ReadWrite","ReadWrite" },
            };
        }
        #endregion
        #region 释放资源
        public override void Dispose()
        {
            base.Dispose();
        }
        #endregion

        #endregion
    }
}
