/*
 * Shows a collection of Template objects as an editable grid of TemplateItemViewModel children.
 * Loading wraps each Template in a child, relays each child's NameChanged through ItemNameChange
 * and rebuilds a name lookup. Saving clears the Template collection and refills it from the
 * children in their current order. Adding names a new template from a numbered "template" prefix,
 * and removing records the old name with an empty new name in the NameChangedCache list. Column
 * definitions for spreadsheet import and export are built once and cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVIRIO.SCADA.Common.Collection;
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.DataService;
using ZALVIRIO.SCADA.DataService.Templates;
using ZALVIRIO.SCADA.Helper;
using ZALVIRIO.SCADA.Helper.ExcellHelper;
using ZALVIRIO.SCADA.UICommon.Helper;
using ZALVIRIO.SCADA.UICommon.ViewModel;

namespace ZALVIRIO.SCADA.DataServiceConfig.ViewModel
{
    public class TemplatesViewModel : CustomDataGridViewModel
    {
        public event EventHandler ItemNameChange;
        private List<ColumnInfo> _columnInfos;
        /// <summary>
        /// Maps each child's name to itself. The setter flags a change only when a different
        /// dictionary instance is assigned. UpdataDicTemplateName edits this instance in place, so
        /// it raises no change notice.
        /// </summary>
        public Dictionary<string, string> DicTemplateName
        {
            get { return _dicTemplate; }
            set
            {
                if (_dicTemplate != value)
                {
                    _dicTemplate = value;
                    IsModify = true;
                    OnPropertyChanged("DicTemplateName");
                }
            }
        }
        /// <summary>
        /// Starts empty so UpdataDicTemplateName can clear it before any dictionary is assigned.
        /// </summary>
        private Dictionary<string, string> _dicTemplate = new Dictionary<string, string>();
        /// <summary>
        /// A null template collection is replaced by an empty one, so Model is set to a real
        /// collection before LoadModel runs.
        /// </summary>
        public TemplatesViewModel(ObjectCollection<DataLink, Template> templates, TopicGroupLinkViewModel parent)
        {
            Parent = parent;
            if (templates == null) templates = new ObjectCollection<DataLink, Template>();
            Model = templates;
            Name = "Templates";
            HiddenToolBatchAddButton = true;
            HiddenToolClearButton = true;
            HiddenToolInputButton = true;
            HiddenToolOutPutButton = true;
            HiddenToolInsetButton = true;
            HiddenToolSaveButton = true;
            LoadModel();
        }

        protected override bool IsModelMap { get; set; } = true;



        public override bool IsModify { get; set; }

        public override void LoadModel()
        {
            ObjectCollection<DataLink, Template> templates = Model as ObjectCollection<DataLink, Template>;
            if (templates == null)
            {
                Logger.Trace("Model is Null");
                return;
            }

            foreach (Template item in templates)
            {
                // Each wrapper's name change is relayed upward with the child as the sender.
                var tag = new TemplateItemViewModel(this, item);
                tag.NameChanged += NameChange;
                AddChild(tag);
            }
            // Rebuilt after all children exist; a duplicate template name makes Dictionary.Add
            // throw here.
            UpdataDicTemplateName();
        }

        private void NameChange(object sender, NameChangedEventArgs e)
        {
            ItemNameChange?.Invoke(sender, e);
        }

        public override void SaveModel()
        {
            ObjectCollection<DataLink, Template> templates = Model as ObjectCollection<DataLink, Template>;
            if (templates == null)
            {
                Logger.Trace("Model is Null");
                return;
            }
            // The collection is emptied first so it ends up holding just the children's models, in
            // child order; each child saves its edits before its model is added.
            templates.Clear();
            foreach (var item in ChildViewModels)
            {
                item.SaveModel();
                templates.Add(item.Model as Template);
            }
        }



        #region Funs

        /// <summary>
        /// 创建模板
        /// </summary>
        /// <param name="refTagVariableViewModel">引用的参考模板</param>
        private TemplateItemViewModel CreateTagVariable(TemplateItemViewModel refTagVariableViewModel)
        {
            try
            {
                TemplateItemViewModel viewModel;
                // If GetMaxNum("template") returns 3, GetNewName is asked for the name with number
                // 4.
                string name = GetNewName("template", GetMaxNum("template") + 1);
                viewModel = new TemplateItemViewModel(this, new Template() { Name = name });
                AddChild(viewModel);
                return viewModel;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public void UpdataDicTemplateName()
        {
            DicTemplateName.Clear();
            foreach (var item in ChildViewModels)
            {
                DicTemplateName.Add(item.Name, item.Name);
            }
        }
        #endregion

        #region Toolbar Actions

        public override bool Add()
        {
            try
            {
                bool isSuccessAdd = true;
                TemplateItemViewModel newTagVariableViewModel;
                // 首先创建一个独立的模板
                newTagVariableViewModel = CreateTagVariable(SelectedRow as TemplateItemViewModel);
                if (newTagVariableViewModel == null)
                {
                    Logger.Info("新增变量时,新增的变量为null，不向下执行添加");
                    return isSuccessAdd = false;
                }
                AddChild(newTagVariableViewModel);
                return isSuccessAdd;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // Runs on success, on failure and on exception, so the modified flag is cleared
                // after every add attempt.
                IsModify = false;
            }
        }

        public override bool Remove(BaseViewModel selectedBaseViewModel)
        {
            try
            {
                bool isSuccess = true;
                if (selectedBaseViewModel == null) return isSuccess = false;
                RemoveChild(selectedBaseViewModel);

                // CacheList is a list reached through the NameChangedCache type; an entry with an
                // empty NewName is appended for the removed name.
                NameChangedCache.CacheList.Add(new NameChangedCache
                {
                    OldName = selectedBaseViewModel.Name,
                    NewName = string.Empty
                });

                return isSuccess;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                IsModify = false;
            }
        }

        public override bool Clear()
        {
            try
            {
                // ToList takes a snapshot because Remove takes children out of ChildViewModels
                // during the loop; each removal also appends its own NameChangedCache entry.
                foreach (var var in ChildViewModels.ToList())
                {
                    Remove(var);
                }
                return true;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                IsModify = false;
            }
        }

        public override bool CheckExistSameName(string name)
        {
            // The foreach casts each child to TemplateItemViewModel; the name test is a
            // case-sensitive exact match.
            foreach (TemplateItemViewModel item in ChildViewModels)
            {
                if (item.Name == name) return true;
            }
            return false;
        }
        #region Excel
        /// <summary>
        /// 列标题
        /// </summary>
        public List<ColumnInfo> ColumnInfos
        {
            get
            {
                // Built on first read and reused afterwards; the setter can replace the cached
                // list.
                if (_columnInfos != null)
                {
                    return _columnInfos;
                }
                return _columnInfos = GetColumnInfos();
            }
            set
            {
                if (value != _columnInfos)
                {
                    _columnInfos = value;
                }
            }
        }

        private List<ColumnInfo> GetColumnInfos()
        {
            List<ColumnInfo> columnInfos = new List<ColumnInfo>();
            try
            {

                // Four columns in this order; Name carries a NotNullRule, and both format columns
                // pass through FormatConverter as JSON text.
                columnInfos.Add(new ColumnInfo("Name", "名称", typeof(string))
                { Rule = new NotNullRule() });
                columnInfos.Add(new ColumnInfo("TopicTemplate", "主题格式")
                { Converter = new FormatConverter() });
                columnInfos.Add(new ColumnInfo("MessageTemplate", "消息格式")
                { Converter = new FormatConverter() });
                columnInfos.Add(new ColumnInfo("Description", "描述", typeof(string)));
            }
            catch (Exception exception)
            {
                // A failure is logged, and the columns added so far are still returned.
                Logger.Exception(exception);
            }

            if (columnInfos?.Count > 0)
            {
                // The pair has the same shape as the (parent, template) arguments this class
                // passes to TemplateItemViewModel, with no template given.
                columnInfos[0].ModelConstructParameters = new object[] { this, null };
            }
            return columnInfos;
        }
        #endregion
        #endregion
    }
}
