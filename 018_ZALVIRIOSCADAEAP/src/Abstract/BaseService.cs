/*
 * Gives each derived service type one shared instance; each closed BaseService<T> has its own lock
 * and instance field. GetInstance creates the instance under the lock on its first call and runs
 * Init before publishing it, so no caller receives an instance before Init has run. Init's result
 * is ignored. ReStart runs Start only when Stop returns true.
 */
namespace ZALVIRIO.SCADA.EAP.Abstract
{
    /// <summary>
    /// 单例服务基类：GetInstance 第一次调用时创建实例并执行 Init
    /// </summary>
    public abstract class BaseService<T> where T : BaseService<T>, new()
    {
        private static readonly object SyncRoot = new object();
        private static T _instance;

        public static T GetInstance()
        {
            lock (SyncRoot)
            {
                if (_instance == null)
                {
                    var instance = new T();
                    instance.Init();
                    _instance = instance;
                }
                return _instance;
            }
        }

        protected virtual bool Init()
        {
            return true;
        }

        public virtual bool Start()
        {
            return true;
        }

        public virtual bool Stop()
        {
            return true;
        }

        public virtual bool ReStart()
        {
            return Stop() && Start();
        }
    }
}
