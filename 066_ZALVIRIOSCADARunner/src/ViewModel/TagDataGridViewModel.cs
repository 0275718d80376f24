/*
 * Fills a data grid with one row per tag of a tag group. The constructor converts each tag with
 * CreateTagViewModelWithTag, which copies the tag's name, type, limits, value, quality and time
 * stamp into a TagViewModel while its FirstLoad flag is set. It skips system tags whose extended
 * domain is "DISABLE" in any letter case. GetDataTypeFromClassType maps the tag's class-type name
 * to a DataType value, which is used to look up the type's display text.
 */
using ZALVIRIO.SCADA.IOCore.Tag;
using ZALVIRIO.SCADA.Tag;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using System;
using System.Windows;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.RDDC;

namespace ZALVIRIO.SCADA.Runner.ViewModel
{
    public class TagDataGridViewModel : CustomDataGridViewModel
    {

        protected override bool IsModelMap { get; set; }

        public TagGroupTreeNodeViewModel TagGroupTreeNodeViewModel
        {
            get;
            set;
        }

        public TagGroup TagGroup
        {
            get;
            set;
        }

        public TagDataGridViewModel(TagGroupTreeNodeViewModel tagGroupTreeNodeViewModel, TagGroup tagGroup)
        {

            TagGroupTreeNodeViewModel = tagGroupTreeNodeViewModel;

            // A null group, a null tag list or an empty list leaves the grid empty.
            if (tagGroup?.Tags?.Count > 0)
            {
                //页面首次加载将数据全部呈现（且分页）
                foreach (var tag in tagGroup.Tags)
                {
                    var tagViewModel = CreateTagViewModelWithTag(tag);//将Tag对象转为TagViewModel对象
                    if (tagViewModel.IsSysTag)
                    {
                        // ToUpper makes the check case-insensitive, so "disable" and "Disable" are
                        // skipped too.
                        if (tagViewModel.ExtendedDomain?.ToUpper() == "DISABLE")
                        {
                            continue;
                        }

                    }
                    AddChild(tagViewModel);
                }
            }
            // The grid is shown with its tool panel hidden.
            HiddenToolPanel = true;
        }

        public override bool CanRemove()
        {
            return false;
        }

        /// <summary>
        /// 通过Tag对象创建一个TagViewModel对象
        /// </summary>
        /// <param name="tag"></param>
        /// <returns></returns>
        public TagViewModel CreateTagViewModelWithTag(ITag tag)
        {
            // A null tag gives a null view model.
            if (tag == null) return null;  
            TagViewModel tagViewModel = new TagViewModel(tag);

            // FirstLoad stays true while the fields are filled and is reset after the try block,
            // even when filling fails.
            tagViewModel.FirstLoad = true;//更新布尔值要成立，否则会影响后续更新操作

            try
            {
                tagViewModel.Name = tag.Name;
                // The class-type name gives a DataType, and its int value is the key into
                // DicDataType for the display text.
                tagViewModel.DataType = (int)GetDataTypeFromClassType(tag.ClassType);
                tagViewModel.DataTypeText = tagViewModel.DicDataType[tagViewModel.DataType];
                if (tag is IRealTag)
                {
                    var tagIRealTag = (IRealTag)tag;
                    tagViewModel.Unit = tagIRealTag.Unit;
                    // Digits are copied only for float and double tags; other real tags keep their
                    // default.
                    if (tag is FloatTag || tag is DoubleTag)
                    {
                        tagViewModel.Digits = tagIRealTag.Digits.ToString();
                    }

                    tagViewModel.MaxValue = tagIRealTag.MaxValue.ToString();
                    tagViewModel.MinValue = tagIRealTag.MinValue.ToString();
                }
                tagViewModel.InitValue = tag.InitValue.ToString();
                tagViewModel.IsSaveInitValue = tag.IsSaveInitValue;
                tagViewModel.ExtendedDomain = tag.ExtendedDomain;
                tagViewModel.Description = tag.Description;
                tagViewModel.Value = tag.Value;
                // The quality stamp's int value is the key into DataQualityDic.
                tagViewModel.DataQuality = tagViewModel.DataQualityDic[((int)tag.QualityStamp)];
                tagViewModel.TimeStamp = tag.TimeStamp;
                tagViewModel.IsSysTag = tag.IsSysTag;
                tagViewModel.IsReadOnly = tag.IsReadOnly;
                if (tag.IsSysTag)
                {
                    if (tag.ExtendedDomain?.ToUpper() == "DISABLE")
                    {
                        // Collapsing the row matters for callers other than the constructor, which
                        // already skips these tags.
                        tagViewModel.RowVisibility = Visibility.Collapsed;//添加系统标签之后，动态修改此系统标签的扩展域为不显示(收集时不添加)
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure is logged and the partly filled view model is still returned.
                Logger.Exception(ex);
            }
            tagViewModel.FirstLoad = false;

            return tagViewModel;
        }

        /// <summary>
        /// 通过Tag的类型获取DataType类型
        /// </summary>
        /// <param name="classType"></param>
        /// <returns></returns>
        public DataType GetDataTypeFromClassType(string classType)
        {
            // Any name not listed, such as "Int64Tag", falls back to LongTag.
            DataType dataType = DataType.LongTag;
            // Trim lets names with surrounding spaces match, e.g. " FloatTag " gives FloatTag;
            // classType must not be null.
            switch (classType.Trim())
            {
                case "BoolTag":
                    dataType = DataType.BoolTag;
                    break;
                case "StringTag":
                    dataType = DataType.StringTag;
                    break;
                case "ULongTag":
                    dataType = DataType.ULongTag;
                    break;
                case "LongTag":
                    dataType = DataType.LongTag;
                    break;
                case "DoubleTag":
                    dataType = DataType.DoubleTag;
                    break;
                case "SByteTag":
                    dataType = DataType.SByteTag;
                    break;
                case "ByteTag":
                    dataType = DataType.ByteTag;
                    break;
                case "Int16Tag":
                    dataType = DataType.Int16Tag;
                    break;
                case "UInt16Tag":
                    dataType = DataType.UInt16Tag;
                    break;
                case "Int32Tag":
                    dataType = DataType.Int32Tag;
                    break;
                case "UInt32Tag":
                    dataType = DataType.UInt32Tag;
                    break;
                case "FloatTag":
                    dataType = DataType.FloatTag;
                    break;
                case "DateTimeTag":
                    dataType = DataType.DateTimeTag;
                    break;
                case "DynamicTag":
                    dataType = DataType.DynamicTag;
                    break;
                default:
                    dataType = DataType.LongTag;
                    break;
            }

            return dataType;
        }
    }
}
