using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ZALVIRIO.SCADA.IOConfig.ViewModel.Redundancy;

namespace ZALVIRIO.SCADA.IOConfig.View.Redundancy
{
    /// <summary>
    /// 冗余通道穿梭框：左边设备的全部通道，右边已选的冗余通道
    /// </summary>
    public class Transfer : UserControl
    {
        public ListBox AllChannelLB { get; } = new ListBox { Width = 150, Height = 200 };

        public ListBox SelectChannelLB { get; } = new ListBox { Width = 150, Height = 200, DisplayMemberPath = "Name" };

        public Transfer()
        {
            var buttons = new StackPanel { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(5) };
            buttons.Children.Add(CreateButton(">", (s, e) => Add()));
            buttons.Children.Add(CreateButton("<", (s, e) => Remove()));
            var defaultButton = CreateButton("默认", (s, e) => SetDefault());
            buttons.Children.Add(defaultButton);
            var root = new StackPanel { Orientation = Orientation.Horizontal };
            root.Children.Add(AllChannelLB);
            root.Children.Add(buttons);
            root.Children.Add(SelectChannelLB);
            Content = root;
        }

        private ObservableCollection<RddcItemConfigViewModel> Items => SelectChannelLB.ItemsSource as ObservableCollection<RddcItemConfigViewModel>;

        private static Button CreateButton(string text, RoutedEventHandler click)
        {
            var button = new Button { Content = text, Width = 50, Margin = new Thickness(2) };
            button.Click += click;
            return button;
        }

        private void Add()
        {
            var name = AllChannelLB.SelectedItem as string;
            if (name == null || Items == null || Items.Any(i => i.Name == name)) return;
            Items.Add(new RddcItemConfigViewModel { Name = name, IsDefault = Items.Count == 0 });
            Modified();
        }

        private void Remove()
        {
            var item = SelectChannelLB.SelectedItem as RddcItemConfigViewModel;
            if (item == null) return;
            Items.Remove(item);
            if (item.IsDefault && Items.Count > 0) Items[0].IsDefault = true;
            Modified();
        }

        private void SetDefault()
        {
            var item = SelectChannelLB.SelectedItem as RddcItemConfigViewModel;
            if (item == null) return;
            foreach (var i in Items) i.IsDefault = i == item;
            Modified();
        }

        private void Modified()
        {
            if (DataContext is RddcConfigViewModel viewModel) viewModel.IsModify = true;
        }
    }
}
