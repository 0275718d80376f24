/*
 * Turns a flat array of OPC UA attribute values into table rows. LoadModel walks the array five
 * values at a time, drops values with a bad status and names each row from the browse map or from
 * the parent path. It then maps the access-level bits to text. GridItem is the row it fills.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Opc.Ua;

namespace ZALVIRIO.SCADA.IO.OPCUAConfig.ViewModel
{
    /// <summary>
    /// 节点属性表：ReadOneNodeFiveAttributes 读出的值每五个一行（NodeId、DisplayName、Value、DataType、AccessLevel）
    /// </summary>
    public class NodeAttributeViewModel
    {
        private readonly DataValue[] _source;
        private readonly Dictionary<string, NodeId> _nodeAndAdress;
        private readonly string _parentName;

        public NodeAttributeViewModel(DataValue[] source, Dictionary<string, NodeId> nodeAndAdress, string parentName)
        {
            _source = source;
            _nodeAndAdress = nodeAndAdress;
            _parentName = parentName;
        }

        public ObservableCollection<GridItem> NodesGroup { get; } = new ObservableCollection<GridItem>();

        public void LoadModel()
        {
            NodesGroup.Clear();
            // The i + 4 bound takes only complete groups: 12 values give rows from indexes 0 and
            // 5, and the last two values are ignored.
            for (int i = 0; i + 4 < _source.Length; i += 5)
            {
                NodeId nodeId = Good(_source[i]) as NodeId;
                // A group whose first value is missing, bad or not a NodeId yields no row.
                if (nodeId == null)
                {
                    continue;
                }
                string displayName = Good(_source[i + 1])?.ToString();
                // 名称为节点在浏览树中的路径，树中没有时为 父节点路径.显示名
                string name = _nodeAndAdress?.FirstOrDefault(p => nodeId.Equals(p.Value)).Key ?? _parentName + "." + displayName;
                // Value stays the raw object, or null, and DataType is the text of the data type's
                // NodeId.
                NodesGroup.Add(new GridItem
                {
                    Name = name,
                    Address = nodeId.ToString(),
                    Value = Good(_source[i + 2]),
                    DataType = Good(_source[i + 3])?.ToString(),
                    AccessLevel = ToAccessLevel(Good(_source[i + 4]))
                });
            }
        }

        /// <summary>
        /// Good and uncertain statuses both pass; only a bad status or a null entry becomes null.
        /// </summary>
        private static object Good(DataValue dataValue)
        {
            return dataValue == null || StatusCode.IsBad(dataValue.StatusCode) ? null : dataValue.Value;
        }

        private static string ToAccessLevel(object value)
        {
            if (value == null)
            {
                return null;
            }
            byte accessLevel = System.Convert.ToByte(value);
            // Only the current read and write bits count: 3 gives ReadWrite, 1 ReadOnly, 2
            // WriteOnly and 0 null.
            bool read = (accessLevel & AccessLevels.CurrentRead) != 0;
            bool write = (accessLevel & AccessLevels.CurrentWrite) != 0;
            return read && write ? "ReadWrite" : read ? "ReadOnly" : write ? "WriteOnly" : null;
        }
    }

    /// <summary>
    /// 节点属性表的一行
    /// </summary>
    public class GridItem
    {
        public string Name { get; set; }

        public string Address { get; set; }

        public object Value { get; set; }

        public string DataType { get; set; }

        public string AccessLevel { get; set; }
    }
}
