/*
 * Keeps a process-wide registry that maps an interface type to the one object serving it, and
 * routes message and window requests to those objects. Callers register implementations such as
 * IWindowDisplay or IViewModelMap before use. The message methods instead create a MessageDisplay
 * on first use if none was registered. Registering again under the same type replaces the earlier
 * object.
 */
using System;
using System.Collections.Generic;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;
using ZALVIRIO.SCADA.Common;

namespace ZALVIRIO.SCADA.UICommon.WindowManage
{
    public static class ScadaWindowManager
    {
        private static Dictionary<Type, object> _instanceDic = new Dictionary<Type, object>();
        public static void Register(object scadaWorkbench, Type interfaceType)
        {
            _instanceDic[interfaceType] = scadaWorkbench;
        }

        public static void UnRegister(Type interfaceType)
        {
            _instanceDic.Remove(interfaceType);
        }

        public static bool ContainsInstance(Type interfaceType)
        {
            return _instanceDic.ContainsKey(interfaceType);
        }

        /// <summary>
        /// Returns default(T), which is null for interfaces, when nothing is registered under
        /// typeof(T); a registered object of another type makes the cast throw
        /// InvalidCastException.
        /// </summary>
        public static T GetInstance<T>()
        {
            object instance;
            if (_instanceDic.TryGetValue(typeof(T), out instance))
            {
                return (T)instance;
            }
            return default(T);
        }

        public static void ShowException(System.Exception ex, string message = null)
        {
            // Adds a MessageDisplay only when the key is missing, so one registered earlier is
            // kept.
            CheckMesageDisplayInstance();
            GetInstance<IMessageDisplay>().ShowException(ex, message);
        }

        public static void ShowMessage(string message, string caption = null)
        {
            CheckMesageDisplayInstance();
            GetInstance<IMessageDisplay>().ShowMessage(message, caption);
        }

        public static bool AskQuestion(string question, string caption = null)
        {
            CheckMesageDisplayInstance();
            return GetInstance<IMessageDisplay>().AskQuestion(question, caption);
        }

        private static IMessageDisplay GetMessageDisplayInstance()
        {
            return new MessageDisplay();
        }

        private static void CheckMesageDisplayInstance()
        {
            if (!_instanceDic.ContainsKey(typeof(IMessageDisplay)))
            {
                _instanceDic[typeof(IMessageDisplay)] = GetMessageDisplayInstance();
            }
        }


        public static bool? ShowWindow(MellariaWindowSetting windowSetting)
        {
            // Yields null without showing anything when no IWindowDisplay is registered.
            return GetInstance<IWindowDisplay>()?.ShowWindow(windowSetting);
        }

        public static IViewModelMap GetViewModelMap()
        {
            return GetInstance<IViewModelMap>();
        }
    }
}
