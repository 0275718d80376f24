/*
 * WPF user control that implements IUIModule with settable Id and DisplayName; the server-taking
 * constructor fills both before calling Init, and Dispose runs through Close.
 */
using ZALVIRIO.SCADA.Recipe;
using ZALVIRIO.SCADA.UICore;
using System;
using System.Windows.Controls;

namespace ZALVIRIO.SCADA.RecipeConfig.View
{
    public partial class DescriptionView : UserControl, IUIModule
    {
        #region IUIModule 成员

        public string Id
        {
            get;
            set;
        }

        public string DisplayName
        {
            get;
            set;
        }

        public string ProjectPath
        {
            get
            {
                // Any read of ProjectPath throws NotImplementedException.
                throw new NotImplementedException();
            }
        }

        #endregion

        #region 构造

        //生成设计时预览需要
        public DescriptionView()
        {
            // Only loads the XAML, so Id and DisplayName stay null here.
            InitializeComponent();
        }

        public DescriptionView(RecipeServer recipeServer)
        {
            // The Id is the full type name with a "SCADA_" prefix, giving
            // "SCADA_ZALVIRIO.SCADA.RecipeConfig.View.DescriptionView".
            Id = "SCADA_" + typeof(DescriptionView).FullName;
            DisplayName = "配方";
            InitializeComponent();

            // The server is passed as the single element of the object array that Init takes.
            Init(new object[] { recipeServer });
        }

        #endregion

        #region IUIModule 成员

        public void Init(object[] paramers)
        {

        }

        public void Close()
        {

        }

        #endregion

        #region IDisposable 成员

        public void Dispose()
        {
            // Dispose only calls Close, so shutdown steps placed in Close also run on disposal.
            Close();
        }

        #endregion
    }
}
