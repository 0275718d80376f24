using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using ZALVIRIO.SCADA.IOConfig.ViewModel;
using ZALVIRIO.SCADA.IOCore.Tag;

namespace ZALVIRIO.SCADA.IOConfig.View
{
    /// <summary>
    /// 量程类转换界面（线性、开方）：转换类型、IO变量上下限、工程值上下限
    /// </summary>
    public abstract class RangeChangeView : UserControl, IValueChange
    {
        protected readonly ValuesChangeViewModel _viewModel;

        protected RangeChangeView(ValuesChangeViewModel viewModel, TitleEnum title, IoDataConverterMode converterMode)
        {
            _viewModel = viewModel;
            Title = title;
            ConverterModel = converterMode;
            UnShowType = new List<DataType> { DataType.Bool, DataType.String, DataType.DateTime, DataType.Dynamic, DataType.BitString32, DataType.ByteString };
            DataContext = viewModel;
            var grid = new Grid { Margin = new Thickness(5) };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(200) });
            var convertType = new ComboBox { ItemsSource = viewModel.ConvertTypeStrs };
            convertType.SetBinding(ComboBox.SelectedItemProperty, new Binding("ConvertTypeStr"));
            AddRow(grid, new Label { Content = "转换类型:" }, convertType);
            AddRow(grid, new Label { Content = "IO变量最大值:" }, Box("MaxValue"));
            AddRow(grid, new Label { Content = "IO变量最小值:" }, Box("MinValue"));
            AddRow(grid, Caption("MaxEngineerValueLabel"), Box("MaxEngineerValue"));
            AddRow(grid, Caption("MinEngineerValueLabel"), Box("MinEngineerValue"));
            Content = grid;
        }

        public TitleEnum Title { get; set; }

        public List<DataType> UnShowType { get; set; }

        public IoDataConverterMode ConverterModel { get; set; }

        public void Init()
        {
        }

        public bool Save()
        {
            _viewModel.IOTagViewModel.ConverterMode = ConverterModel;
            _viewModel.SaveModel();
            return true;
        }

        private static Label Caption(string path)
        {
            var label = new Label();
            label.SetBinding(ContentProperty, new Binding(path));
            return label;
        }

        private static TextBox Box(string path)
        {
            var box = new TextBox { Margin = new Thickness(2) };
            box.SetBinding(TextBox.TextProperty, new Binding(path) { UpdateSourceTrigger = UpdateSourceTrigger.LostFocus });
            return box;
        }

        private static void AddRow(Grid grid, UIElement caption, UIElement editor)
        {
            grid.RowDefinitions.Add(new RowDefinition());
            int row = grid.RowDefinitions.Count - 1;
            Grid.SetRow(caption, row);
            Grid.SetRow(editor, row);
            Grid.SetColumn(editor, 1);
            grid.Children.Add(caption);
            grid.Children.Add(editor);
        }
    }

    /// <summary>
    /// 线性转换
    /// </summary>
    public class Linear : RangeChangeView
    {
        public Linear(ValuesChangeViewModel viewModel) : base(viewModel, TitleEnum.线性, IoDataConverterMode.Linear) { }
    }

    /// <summary>
    /// 开方转换
    /// </summary>
    public class RootingChange : RangeChangeView
    {
        public RootingChange(ValuesChangeViewModel viewModel) : base(viewModel, TitleEnum.开方, IoDataConverterMode.Rooting) { }
    }

    /// <summary>
    /// BCD8421 码转换：只用于整数类型，无参数
    /// </summary>
    public class BCD8421Change : UserControl, IValueChange
    {
        private readonly ValuesChangeViewModel _viewModel;

        public BCD8421Change(ValuesChangeViewModel viewModel)
        {
            _viewModel = viewModel;
            Content = new Label { Content = "按 BCD8421 码转换", Margin = new Thickness(5) };
        }

        public TitleEnum Title { get; set; } = TitleEnum.BCD8421;

        public List<DataType> UnShowType { get; set; } = new List<DataType>
        {
            DataType.Bool, DataType.String, DataType.DateTime, DataType.Dynamic, DataType.Float, DataType.Double, DataType.BitString32, DataType.ByteString
        };

        public IoDataConverterMode ConverterModel { get; set; } = IoDataConverterMode.BCD8421;

        public void Init()
        {
        }

        public bool Save()
        {
            _viewModel.IOTagViewModel.ConverterMode = ConverterModel;
            _viewModel.SaveModel();
            return true;
        }
    }
}
