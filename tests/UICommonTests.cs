/*
 * Tests UICommon view-model behaviour with small subclasses defined here. LinkModel carries
 * validation attributes checked through its indexer and Error. NodeViewModel is registered in a
 * test ViewModelMap through ScadaWindowManager. Counter checks which PropertyChanged names are
 * raised. The map registration is static, so each test removes it in finally.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Xunit;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.AutoUI.UIAttribute;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICommon.WindowManage;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;

namespace Tests
{
    /// <summary>
    /// UICommon view-model logic that touches no WPF type: the attribute validation the AutoUI
    /// editors bind to, change notification, and the view-model map reached through ScadaWindowManager.
    /// </summary>
    public class UICommonTests
    {
        /// <summary>
        /// Its indexer takes a property name and returns that property's attribute error; Error
        /// gathers the errors for the whole model.
        /// </summary>
        private class LinkModel : UIModel
        {
            [DisplayName("IP地址"), IsIPAddress]
            public string Ip { get; set; }

            [IsName]
            public string Alias { get; set; }
        }

        private class NodeViewModel : BaseViewModel
        {
            /// <summary>
            /// Private field read by name below, so GetPropertyValue reaches non-public fields as
            /// well.
            /// </summary>
            private int _port = 502;
            public string Text { get; set; }
            public override void LoadModel() { }
            public override void SaveModel() { }
        }

        private class Counter : NotifyPropertyChanged
        {
            public int Value { get; set; }
            public void Raise() => OnPropertyChanged(() => Value);
        }

        /// <summary>
        /// In-memory map that keys view models by FullName; GetViewModels throws if two items share
        /// a FullName.
        /// </summary>
        private class ViewModelMap : IViewModelMap
        {
            public readonly List<BaseViewModel> Items = new List<BaseViewModel>();
            public void Add(BaseViewModel baseViewModel) => Items.Add(baseViewModel);
            public bool Remove(BaseViewModel baseViewModel) => Items.Remove(baseViewModel);
            public Dictionary<string, BaseViewModel> GetViewModels() => Items.ToDictionary(i => i.FullName);
            public void ClearDeletedViewModels(BaseViewModel moduleRoot) { }
            public BaseViewModel SearchViewModel(string fullName) => Items.FirstOrDefault(i => i.FullName == fullName);
        }

        [Fact]
        public void EditorValidation_ReportsAttributeErrorsPerPropertyAndForTheModel()
        {
            // The last octet 300 is above 255, and the alias starts with a digit.
            var model = new LinkModel { Ip = "192.168.1.300", Alias = "1st" };
            Assert.Equal("IP地址不正确", model["Ip"]);
            Assert.Equal("名称不能以数字开头", model["Alias"]);
            Assert.Contains("IP地址设置不正确", model.Error);

            model.Ip = "192.168.1.30";
            model.Alias = "line_a";
            // A valid property gives an empty string, not null.
            Assert.Equal(string.Empty, model["Ip"]);
            Assert.Equal(string.Empty, model.Error);
            Assert.False(new IsNameAttribute().IsValid("a.b"));
            // Null passes the IP check, so an empty field only fails if another rule rejects it.
            Assert.True(new IsIPAddressAttribute().IsValid(null));
        }

        [Fact]
        public void ViewModels_RegisterInTheMap_PropagateModify_AndReadMembersByName()
        {
            var map = new ViewModelMap();
            // View models find the map through ScadaWindowManager, which is why registration comes
            // before any view model is created.
            ScadaWindowManager.Register(map, typeof(IViewModelMap));
            try
            {
                var root = new NodeViewModel { Name = "Root" };
                var child = new NodeViewModel { Name = "Child", Parent = root, Text = "t" };
                // After renaming to a name with a space, the lookup still finds Root.Child.
                child.Name = "bad name";
                Assert.Equal("Root.Child", map.SearchViewModel("Root.Child")?.FullName);

                // Setting IsModify on the child marks the parent too, even after the parent was
                // cleared.
                root.IsModify = false;
                child.IsModify = true;
                Assert.True(root.IsModify);

                Assert.Equal("t", child.GetPropertyValue("Text"));
                Assert.Equal(502, child.GetPropertyValue("_port"));
                Assert.True(child.SetPropertyValue("Text", "u"));
                Assert.Equal("u", child.Text);

                // Dispose removes the view model from the registered map.
                child.Dispose();
                Assert.DoesNotContain(child, map.Items);
            }
            finally
            {
                ScadaWindowManager.UnRegister(typeof(IViewModelMap));
            }
        }

        [Fact]
        public void NotifyPropertyChanged_NamesTheProperty_AndRaisesIsModifyOnlyOnChange()
        {
            var counter = new Counter();
            var names = new List<string>();
            counter.PropertyChanged += (s, e) => names.Add(e.PropertyName);
            // Raise takes the name from the lambda, so "Value" is reported without a string
            // literal.
            counter.Raise();
            counter.IsModify = true;
            // The second assignment makes no change and raises nothing, so "IsModify" appears only
            // once.
            counter.IsModify = true;
            Assert.Equal(new[] { "Value", "IsModify" }, names);
        }
    }
}
