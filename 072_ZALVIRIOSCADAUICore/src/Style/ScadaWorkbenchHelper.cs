/*
 * Extension helpers for the workbench, plus ViewTree, which answers descendant and ancestor
 * queries over a map from each view to its parent Id. The question helpers build a multi-line save
 * prompt and map a Yes/No/Cancel message box to a nullable bool. ViewTree walks the dictionary
 * with linear scans and uses visited checks that stop on repeated or circular links. Invoke finds
 * a public instance method by name and argument count through reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;

namespace ZALVIRIO.SCADA.UICore.Style
{
    /// <summary>
    /// 工作台用的扩展方法：保存询问、视图父子树、按名称调用方法
    /// </summary>
    public static class ScadaWorkbenchHelper
    {
        /// <summary>
        /// 询问是否保存所列各项的文字，每项一行
        /// </summary>
        public static string GetMultiItemsQuestionContent<T>(this IEnumerable<T> items, Func<T, string> header)
        {
            // Example: for items A and B the result is the question, then A on its own line, then
            // B on its own line.
            var content = new StringBuilder("是否保存对以下各项的更改？");
            foreach (var item in items)
            {
                // Each AppendLine comes before its item, so the text never ends with a newline.
                content.AppendLine().Append(header(item));
            }
            return content.ToString();
        }

        /// <summary>
        /// 是/否/取消：true 保存，false 不保存，null 取消
        /// </summary>
        public static bool? InternalAskQuestion(this string content, string caption)
        {
            switch (MessageBox.Show(content, caption, MessageBoxButton.YesNoCancel, MessageBoxImage.Question))
            {
                case MessageBoxResult.Yes:
                    return true;
                case MessageBoxResult.No:
                    return false;
                // Cancel, and any other result, maps to null.
                default:
                    return null;
            }
        }

        /// <summary>
        /// 由 视图→父视图 Id 建立视图树
        /// </summary>
        public static ViewTree GetTree(this Dictionary<IView, string> parentIds)
        {
            return new ViewTree(parentIds);
        }

        /// <summary>
        /// 调用对象上名为 methodName、参数个数相同的公共实例方法，返回其结果；没有该方法时返回 null
        /// </summary>
        public static object Invoke(this object target, string methodName, params object[] args)
        {
            // Null args is treated as no arguments, so only parameterless methods match.
            args = args ?? new object[0];
            // Only the name and the parameter count are compared, not the types. Among overloads
            // with the same count, the first one reflection returns is used. A null target yields
            // null.
            var method = target?.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == args.Length);
            // An exception thrown by the method reaches the caller wrapped in
            // TargetInvocationException.
            return method?.Invoke(target, args);
        }
    }

    /// <summary>
    /// 视图父子树，父子关系来自各视图的父视图 Id
    /// </summary>
    public class ViewTree
    {
        private readonly Dictionary<IView, string> _parentIds;

        public ViewTree(Dictionary<IView, string> parentIds)
        {
            _parentIds = parentIds;
        }

        /// <summary>
        /// 把 id 的所有后代视图加入 children（子视图在其后代之前）
        /// </summary>
        public void GetChildren(string id, List<IView> children)
        {
            // Null parent ids are excluded, so a null id finds no children. A child already in the
            // list is skipped, which also ends cycles.
            foreach (var child in _parentIds.Where(p => p.Value != null && p.Value == id).Select(p => p.Key).ToList())
            {
                if (!children.Contains(child))
                {
                    children.Add(child);
                    // The walk is depth-first: each child is followed by its own descendants
                    // before the next sibling. Example: with A parenting B and D, and B parenting
                    // C, A gives B, C, D when B is enumerated before D.
                    GetChildren(child.Id, children);
                }
            }
        }

        /// <summary>
        /// 视图本身在前，其后依次为父视图直到根；没有该 id 的视图时为空数组
        /// </summary>
        public IView[] GetParentsAndSelf(string id)
        {
            var chain = new List<IView>();
            var view = _parentIds.Keys.FirstOrDefault(v => v.Id == id);
            // Stopping on a view already in the chain ends the walk on circular parent links
            // instead of looping.
            while (view != null && !chain.Contains(view))
            {
                chain.Add(view);
                // The view always comes from Keys, so the indexer finds it.
                var parentId = _parentIds[view];
                // A parent id with no matching view ends the chain at the last view found.
                view = parentId == null ? null : _parentIds.Keys.FirstOrDefault(v => v.Id == parentId);
            }
            return chain.ToArray();
        }
    }
}
