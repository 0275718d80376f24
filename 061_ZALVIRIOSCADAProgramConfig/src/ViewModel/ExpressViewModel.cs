/*
 * Holds a single expression string for editing. The constructor stores a non-null string as Model
 * and loads it into Expression, which raises change notification only when the value actually
 * differs. A null argument leaves Model unset and Expression null.
 */
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.Annotations;
using ZALVIRIO.SCADA.UICommon.ViewModel;

namespace ZALVIRIO.SCADA.ProgramConfig.ViewModel
{
    /// <summary>
    /// 表达式视图
    /// </summary>
    public class ExpressViewModel : BaseViewModel
    {
        /// <summary>
        /// 表达式
        /// </summary>
        private string _expression;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="expression"></param>
        public ExpressViewModel(string expression)
        {
            if (expression == null)
            {
                return;
            }
            Model = expression;
            LoadModel();
        }

        /// <summary>
        /// 表达式
        /// </summary>
        public string Expression
        {
            get { return _expression; }
            set
            {
                // Assigning an equal value skips notification, so reloading the same text does not
                // refresh bindings.
                if (_expression != value)
                {
                    _expression = value;
                    OnPropertyChanged("Expression");
                }
            }
        }

        /// <summary>
        /// 加载模型
        /// </summary>
        public sealed override void LoadModel()
        {
            // LoadModel is sealed, so the constructor's call to it cannot reach a derived
            // override; a Model that is not a string leaves Expression as it was.
            var expression = Model as string;
            if (expression == null)
            {
                return;
            }
            Expression = expression;
        }

        /// <summary>
        /// 保存模型
        /// </summary>

        public override void SaveModel()
        {
            var expression = Model as string;
            if (expression == null)
            {
                return;
            }
        }
    }
}
