/*
 * Builds the aggregation-rule editor for a QueryRuleViewModel. The constructor subscribes to the
 * view model's interval and database-change events and creates four AutoView forms over separate
 * property groups. It fills the database, measurement and retention-policy dropdowns from the view
 * model's lists. It also installs commands that open the retention-policy, aggregation and
 * grouping dialogs and copy their results back into the view model as strings. The change events
 * refill the first form's dropdowns on the UI thread, and Confirm saves and then sets whether the
 * confirm button is the default.
 */
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Database;
using ZALVIRIO.SCADA.HDAConfig.ViewModel;
using ZALVIRIO.SCADA.UICommon.AutoUI;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICommon.WindowManage;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;
using ZALVIRIO.SCADA.UICore.Workbench;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace ZALVIRIO.SCADA.HDAConfig.View
{
    /// <summary>
    /// QueryRuleConfigView.xaml 的交互逻辑
    /// </summary>
    public partial class QueryRuleConfigView : UserControl
    {
        public QueryRuleViewModel ViewModle { get; set; }
        public QueryRuleConfigView(QueryRuleViewModel queryRuleViewModel)
        {
            InitializeComponent();

            ViewModle = queryRuleViewModel;
            ViewModle.IntervalCheckEvent += ViewModle_IntervalEvent;
            ViewModle.SrcDbChanged += ViewModle_SrcMeasurementListChanged;
            ViewModle.DesDbChanged += ViewModle_DesMeasurementListChanged;
            this.DataContext = ViewModle;
            // Each AutoView shows only the properties named in its array. At the end of the
            // constructor the four views go into MainGrid, StuffGrid, CheckGrid and AdvanceGrid.
            AutoView autoView = new AutoView(queryRuleViewModel, 2, Orientation.Horizontal, new string[] { "SrcDbName", "DesDbName", "SrcMearsuremnt", "DesMearsuremnt", "SrcRetentionPolicyName", "DesRetentionPolicyName" });
            AutoView stuffView = new AutoView(queryRuleViewModel, 2, Orientation.Horizontal, new string[] { "GroupValue", "GroupTimeUnit", "AggregateFuns", "Tags" });
            AutoView checkView = new AutoView(queryRuleViewModel, 2, Orientation.Horizontal, new string[] { "Resample" });
            AutoView advanceView = new AutoView(queryRuleViewModel, 2, Orientation.Horizontal, new string[] { "ForValue", "ForTimeUnit", "EveryValue", "EveryTimeUnit" });

            // Dropdown items are bound by Key and Value. For the plain string lists below, each
            // item is a KeyValuePair with the same string as key and value, so "db1" becomes
            // ("db1", "db1").
            autoView.SetDataContext("SrcMearsuremnt", queryRuleViewModel.SrcMearsurementList, "Key", "Value");
            autoView.SetDataContext("DesMearsuremnt", queryRuleViewModel.DesMearsurementList, "Key", "Value");
            autoView.SetDataContext("DesRetentionPolicyName", queryRuleViewModel.DesRplist.Select(t =>
            {
                return new KeyValuePair<string, string>(t, t);
            }).ToList(), "Key", "Value");
            autoView.SetDataContext("SrcRetentionPolicyName", queryRuleViewModel.SrcRpList.Select(t =>
            {
                return new KeyValuePair<string, string>(t, t);
            }).ToList(), "Key", "Value");
            autoView.SetDataContext("SrcDbName", queryRuleViewModel.SourceDbList.Select(t =>
            {
                return new KeyValuePair<string, string>(t, t);
            }).ToList(), "Key", "Value");
            autoView.SetDataContext("DesDbName", queryRuleViewModel.DesDbList.Select(t =>
            {
                return new KeyValuePair<string, string>(t, t);
            }).ToList(), "Key", "Value");
            // Opens the retention-policy editor for DesDbConfig. GetDesRpName is called again only
            // when that window returns true, so a cancel changes nothing here.
            queryRuleViewModel.ComRefresh = new UICommand((o) =>
            {
                try
                {

                    RPConfigView rPView = new RPConfigView(new ViewModel.RPItemsViewModel(queryRuleViewModel.DesDbConfig));
                    // Any exception here, including one thrown while building the dialog, is
                    // logged as a warning and reported with a generic message instead of escaping
                    // the command.
                    if (ScadaWorkbenchManager.ShowWindow(rPView.CreatSetting()).Value)
                    {
                        queryRuleViewModel.GetDesRpName(queryRuleViewModel.DesDbConfig);
                    }
                }
                catch (Exception e)
                {
                    Logger.Warn(e.Message);
                    ScadaWindowManager.ShowMessage("加载数据库信息失败!");
                }

                // The command's return value is not used by this code, so each branch returns
                // null; the second delegate returns true unconditionally.
                return null;
            }, () =>
            {
                return true;
            }, null, "...")
            {
                DisplayMode = DisplayMode.ImageOnly,
                IconType = IconType.Run
            };
            queryRuleViewModel.StuffCommand = new UICommand((o) =>
            {
                try
                {
                    // Field names offered in the aggregation dialog come from the currently
                    // selected source retention policy.
                    List<string> fields = queryRuleViewModel.GetFilds(queryRuleViewModel.SrcRetentionPolicyName);
                    // The stored aggregation list is fetched through GetAggregationStuffs only
                    // while SettingAggregationStuffs is null. Later openings reuse the same list,
                    // so earlier edits carry over.
                    queryRuleViewModel.SettingAggregationStuffs = queryRuleViewModel.SettingAggregationStuffs == null ? queryRuleViewModel.GetAggregationStuffs() : queryRuleViewModel.SettingAggregationStuffs;
                    ViewModel.AggreStuffsViewModel aggreStuffsViewModel = new AggreStuffsViewModel(queryRuleViewModel.SettingAggregationStuffs, fields, true);
                    AggregationStuffView aggregationStuffView = new AggregationStuffView(aggreStuffsViewModel);
                    if (ScadaWorkbenchManager.ShowWindow(aggregationStuffView.CreatSetting()).Value)
                    {
                        // The dialog's base ViewModel property holds the AggreStuffsViewModel
                        // passed in, so the edited list is read back from it and flattened into
                        // AggregateFuns by GetFunStr.
                        AggreStuffsViewModel viewModel = aggregationStuffView.ViewModel as AggreStuffsViewModel;
                        queryRuleViewModel.AggregateFuns = GetFunStr(viewModel);
                    }

                }
                catch (Exception e)
                {
                    Logger.Warn(e.Message);
                    ScadaWindowManager.ShowMessage("加载数据库信息失败!");
                }

                return null;
            }, () =>
            {
                return true;
            }, null, "...")
            {
                DisplayMode = DisplayMode.ImageOnly,
                IconType = IconType.Run
            };

            // The grouping command follows the same pattern. Tags supply the field names,
            // SettingGroupStuffs is loaded only while null and then reused, and the result is
            // flattened into Tags.
            queryRuleViewModel.GroupCommand = new UICommand((o) =>
            {
                try
                {
                    List<string> fields = queryRuleViewModel.GetTags();
                    queryRuleViewModel.SettingGroupStuffs = queryRuleViewModel.SettingGroupStuffs == null ? queryRuleViewModel.GetGroupStuffs() : queryRuleViewModel.SettingGroupStuffs;
                    // The third argument is false here, while the aggregation dialog passes true.
                    StuffsViewModelBase aggreStuffsViewModel = new StuffsViewModelBase(queryRuleViewModel.SettingGroupStuffs, fields, false);
                    GroupStuffView groupStuffView = new GroupStuffView(aggreStuffsViewModel);
                    if (ScadaWorkbenchManager.ShowWindow(groupStuffView.CreatSetting()).Value)
                    {
                        queryRuleViewModel.GroupStuffsViewModel = groupStuffView.ViewModel as AggreStuffsViewModel;
                        // Tags is built from the local view model handed to the dialog, which is
                        // the object the dialog edited.
                        queryRuleViewModel.Tags = GetTagStr(aggreStuffsViewModel);
                    }

                }
                catch (Exception e)
                {
                    Logger.Warn(e.Message);
                    ScadaWindowManager.ShowMessage("加载数据库信息失败!");
                }

                return null;
            }, () =>
            {
                return true;
            }, null, "...")
            {
                DisplayMode = DisplayMode.ImageOnly,
                IconType = IconType.Run
            };

            queryRuleViewModel.DatabaseString = new UICommand((o) =>
            {

                return null;
            }, () =>
            {
                return true;
            }, null, "...")
            {
                DisplayMode = DisplayMode.ImageOnly,
                IconType = IconType.Run
            };
            // The views are added last. The change handlers look for the form at index 0 of
            // MainGrid.
            MainGrid.Children.Add(autoView);
            CheckGrid.Children.Add(checkView);
            AdvanceGrid.Children.Add(advanceView);
            StuffGrid.Children.Add(stuffView);

        }
        /// <summary>
        /// Turns each AggregationStuff in the view model's Model list into Method(Column) as
        /// "Alias" and joins the parts with commas. For example, entries (mean, value, avg) and
        /// (max, value, peak) give mean(value) as "avg",max(value) as "peak".
        /// </summary>
        private string GetFunStr(AggreStuffsViewModel aggreStuffsViewModel)
        {
            string funStr = string.Empty;
            foreach (AggregationStuff stuff in (((BaseViewModel)aggreStuffsViewModel).Model) as List<AggregationStuff>)
            {
                funStr += stuff.MethodName + "(" + stuff.ColumnName + ") as \"" + stuff.OtherName + "\",";
            }
            // Only the trailing comma is removed; an empty list leaves the empty string.
            if (funStr.Length > 0)
            {
                funStr = funStr.Remove((funStr.Length - 1), 1);
            }
            return funStr;
        }
        /// <summary>
        /// Joins the ColumnName of each entry with commas, so host and region give "host,region";
        /// an empty list gives an empty string.
        /// </summary>
        private string GetTagStr(StuffsViewModelBase aggreStuffsViewModel)
        {
            string tagStr = string.Empty;
            foreach (AggregationStuff stuff in (((BaseViewModel)aggreStuffsViewModel).Model) as List<AggregationStuff>)
            {
                tagStr += stuff.ColumnName + ",";
            }
            if (tagStr.Length > 0)
            {
                tagStr = tagStr.Remove((tagStr.Length - 1), 1);
            }
            return tagStr;
        }
        /// <summary>
        /// Raised by the view model's interval check. The message says the query range must not be
        /// shorter than the time set for the aggregation or execution interval.
        /// </summary>
        private void ViewModle_IntervalEvent(object sender, EventArgs e)
        {
            ScadaWorkbenchManager.ShowMessage("查询范围不能小于聚合间隔或执行间隔设置的时间");
        }

        /// <summary>
        /// Refills the source measurement, retention-policy and database dropdowns when the view
        /// model raises SrcDbChanged.
        /// </summary>
        private void ViewModle_SrcMeasurementListChanged(object sender, EventArgs e)
        {
            try
            {
                // Invoke runs the refresh synchronously on the control's dispatcher thread, so the
                // handler also works when the event is raised from another thread. Exceptions
                // thrown inside come back to this catch and are only logged.
                this.Dispatcher.Invoke(() => {
                    // The form is found by position. If the first child of MainGrid is not an
                    // AutoView, the cast yields null and the refresh is skipped.
                    AutoView wb = MainGrid.Children[0] as AutoView;
                    if (wb != null)
                    {
                        wb.SetDataContext("SrcMearsuremnt", ViewModle.SrcMearsurementList, "Key", "Value");
                        wb.SetDataContext("SrcRetentionPolicyName", ViewModle.SrcRpList.Select(t =>
                        {
                            return new KeyValuePair<string, string>(t, t);
                        }).ToList(), "Key", "Value");
                        wb.SetDataContext("SrcDbName", ViewModle.SourceDbList.Select(t =>
                        {
                            return new KeyValuePair<string, string>(t, t);
                        }).ToList(), "Key", "Value");
                    }
                });
            }
            catch (Exception ex)
            {
                Logger.Warn("后台数据刷新失败" + ex.Message);
            }
        }
        /// <summary>
        /// Destination counterpart of the source handler. It refreshes the destination measurement,
        /// retention-policy and database dropdowns in the same way.
        /// </summary>
        private void ViewModle_DesMeasurementListChanged(object sender, EventArgs e)
        {
            try
            {
                this.Dispatcher.Invoke(() => {
                    AutoView wb = MainGrid.Children[0] as AutoView;
                    if (wb != null)
                    {
                        wb.SetDataContext("DesMearsuremnt", ViewModle.DesMearsurementList, "Key", "Value");
                        wb.SetDataContext("DesRetentionPolicyName", ViewModle.DesRplist.Select(t =>
                        {
                            return new KeyValuePair<string, string>(t, t);
                        }).ToList(), "Key", "Value");
                        wb.SetDataContext("DesDbName", ViewModle.DesDbList.Select(t =>
                        {
                            return new KeyValuePair<string, string>(t, t);
                        }).ToList(), "Key", "Value");
                    }

                });
            }
            catch (Exception ex)
            {
                Logger.Warn("后台数据刷新失败" + ex.Message);
            }
        }
        /// <summary>
        /// Saves first. The confirm button becomes the Enter-key default only when Remind returns
        /// false.
        /// </summary>
        private void Confirm(object sender, RoutedEventArgs e)
        {
            ViewModle.SaveModel();
            if (ViewModle.Remind())
            {
                confirm_btn.IsDefault = false;
            }
            else
            {
                confirm_btn.IsDefault = true;
            }
        }
        private void Cancel(object sender, RoutedEventArgs e)
        {

        }
        private void PreView(object sender, RoutedEventArgs e)
        {
            ViewModle.GetCQsql();
        }
        /// <summary>
        /// The control itself becomes the window content, and a WPF element can have only one
        /// parent, so one instance backs only one window at a time.
        /// </summary>
        public MellariaWindowSetting CreatSetting()
        {
            return new MellariaWindowSetting()
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                ResizeMode = ResizeMode.NoResize,
                Height = 540,
                Width = 700,
                ShowInTaskbar = false,
                Title = "聚合规则",
                Content = this
            };
        }
    }
}
