/*
 * Pairs a referenced object with its class information. Both are set once in the constructor and
 * are read-only from outside.
 */
using ZALVIRIO.SCADA.Common.Object;

namespace ZALVIRIO.SCADA.ScriptConfig.ScriptObject
{
    public class ScriptObject
    {
        public IRefObject RefObject { get; private set; }

        public ClassInfo ClassInfo
        {
            get; private set;
        }

        public ScriptObject(IRefObject refObject, ClassInfo classInfo)
        {
            RefObject = refObject;
            ClassInfo = classInfo;
        }
    }
}
