using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace ZALVIRIO.SCADA.GatewayConfig.View
{
    /// <summary>
    /// MulSelector.xaml 的交互逻辑
    /// </summary>
    public partial class MulSelector : UserControl
    {
        #region Dependency Property
        public string DisplayMemberPath
        {
            get { return (string)GetValue(DisplayMemberPathProperty); }
            set { SetValue(DisplayMemberPathProperty, value); }
        }

        // Using a DependencyProperty as the backing store for DisplayMemberPath.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty DisplayMemberPathProperty =
            DependencyProperty.Register("DisplayMemberPath", typeof(string), typeof(MulSelector), new PropertyMetadata(null));

        /// <summary>
        /// Declared with an empty-string default, unlike the other path properties, which default
        /// to null.
        /// </summary>
        public string IsSelectedMemberPath
        {
            get { return (string)GetValue(IsSelectedMemberPathProperty); }
            set { SetValue(IsSelectedMemberPathProperty, value); }
        }

        // Using a DependencyProperty as the backing store for IsSelectedMemberPath.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty IsSelectedMemberPathProperty =
            DependencyProperty.Register("IsSelectedMemberPath", typeof(string), typeof(MulSelector), new PropertyMetadata(""));


        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        // Using a DependencyProperty as the backing store for ItemsSource.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(MulSelector), new PropertyMetadata(null));




        /// <summary>
        /// StringFormat and IsSelectedMemberPath are not used by the shown markup or code.
        /// </summary>
        public string StringFormat
        {
            get { return (string)GetValue(StringFormatProperty); }
            set { SetValue(StringFormatProperty, value); }
        }

        // Using a DependencyProperty as the backing store for StringFormat.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty StringFormatProperty =
            DependencyProperty.Register("StringFormat", typeof(string), typeof(MulSelector), new PropertyMetadata(null));



        public object Title
        {
            get { return (object)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        // Using a DependencyProperty as the backing store for Title.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(object), typeof(MulSelector), new PropertyMetadata(null));



        #endregion
        public MulSelector()
        {
            InitializeComponent();
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {

            var checkbox = (CheckBox)sender;

            // Only a List<PermissionSelectModel> is handled; any other ItemsSource type makes both
            // boxes do nothing to the items.
            var source = lst_source.ItemsSource as List<PermissionSelectModel>;
            if (source != null)
            {
                // Unchecking either box changes nothing; only the click that checks a box selects
                // or clears all items.
                if (checkbox.IsChecked == true)
                {
                    // The two boxes are mutually exclusive: checking one unchecks the other, so at
                    // most one of them shows checked.
                    if (checkbox.Name == "chk_all")
                    {//选择全部
                        chk_none.IsChecked = false;
                        source.ForEach(t => t.IsSelected = true);
                    }
                    else
                    {
                        // Any sender not named chk_all is treated as chk_none and clears every
                        // item's IsSelected.
                        chk_all.IsChecked = false;
                        source.ForEach(t => t.IsSelected = false);
                    }
                }
            }
        }
    }
}
