/*
 * Tree node for one HMI page backed by an HMIFile. It keeps any edited SVG in SvgContent until
 * Save writes it to disk. Renaming moves the file, deleting removes it, and disposal takes the
 * node out of the main view model's open-page set through its parent group.
 */
using System.IO;
using ZALVIRIO.SCADA.HMI;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.ViewModel;

namespace ZALVIRIO.SCADA.HMIConfig.ViewModel
{
    /// <summary>
    /// 画面树节点的ViewModel
    /// </summary>
    public class HMITreeNodeViewModel : TreeNodeBaseViewModel
    {
        private HMIFile _hmiFile;

        protected override bool IsModelMap { get; set; } = true;
        /// <summary>
        /// 是否已修改，适用与可编辑类型的TreeNodeViewModel
        /// </summary>
        public override bool IsModify { get; set; }
        /// <summary>
        /// Non-null only while it holds edits read back from the editor; Save resets it to null, so
        /// the next selection reads the file from disk.
        /// </summary>
        public string SvgContent { get; set; }
        public HMITreeNodeViewModel(HMIFile hmiFile)
        {
            Model = _hmiFile = hmiFile;
            this.IconType = UICommon.Interfaces.IconType.View;
            this.LoadModel();

            AllowAddSubNode = false;
            AllowMove = false;
            AllowMoveToThisNode = false;

            ContextMenu?.Clear();
            RightContextName_DeleteCurrentNode = "删除";
            AddContext_ReName();
            AddContext_DeleteCurrentNode();
            AllowMove = false;
        }

        public override TreeNodeBaseViewModel CreateTreeNodeViewModel()
        {
            // The node this returns has no file; LoadModel's null check leaves its Name null.
            return new HMITreeNodeViewModel(null);
        }

        public override void LoadModel()
        {
            Name = _hmiFile?.FileName;
            IsModify = false;
        }
        public override void SaveModel()
        {
        }
        /// <summary>
        /// Deletes the file at the current path, then sets FileName from the node name and writes a
        /// new file. The content used is the argument, otherwise SvgContent, otherwise an empty
        /// string; for example, Save(null) with SvgContent "&lt;svg/&gt;" writes "&lt;svg/&gt;".
        /// </summary>
        public void Save(string content)
        {
            if (!Directory.Exists(_hmiFile.Parent.FullPath))
                Directory.CreateDirectory(_hmiFile.Parent.FullPath);
            if (File.Exists(_hmiFile.FullPath))
                File.Delete(_hmiFile.FullPath);
            _hmiFile.FileName = this.Name;
            content = content ?? this.SvgContent ?? string.Empty;
            File.WriteAllText(_hmiFile.FullPath, content);
            this.SvgContent = null;
            this.IsModify = false;
        }
        /// <summary>
        /// 删除当前画面
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public override object DeleteCurrentNode(params object[] parameters)
        {
            // The file is deleted after base removal, and only if it exists.
            var result = base.DeleteCurrentNode(parameters);
            var path = _hmiFile.FullPath;
            if (File.Exists(path))
                File.Delete(path);
            this.IsModify = true;
            return result;
        }

        /// <summary>
        /// The old path is read before FileName changes; the file is moved only when the name
        /// really changed.
        /// </summary>
        public override void AfterModifyNodeName(string oldNodeName, string newNodeName)
        {
            base.AfterModifyNodeName(oldNodeName, newNodeName);
            if (oldNodeName != newNodeName)
            {
                //旧路径
                var oldPath = _hmiFile.FullPath;
                _hmiFile.FileName = newNodeName;

                //新路径
                var newPath = _hmiFile.FullPath;

                //修改目录
                File.Move(oldPath, newPath);
            }
            IsModify = true;
        }
        public override void Dispose()
        {
            ((this.Parent as HMITreeNodeGroupViewModel))?.Remove(this);
            base.Dispose();
        }
    }
}
