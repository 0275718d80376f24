using System.Collections.Generic;
using System.Linq;

namespace ZALVIRIO.SCADA.PermissionConfig.ViewModel
{
	/// <summary>
	/// 权限选择对话框：列出所有权限，勾选的权限以 ';' 连接为 InitString
	/// </summary>
	public class PermissionsEditViewModel
	{
		public PermissionsEditViewModel(Dictionary<string, PermissionViewModel> dicSource, string initString)
		{
			this.InitString = initString;
			this.Names = dicSource?.Keys.ToList() ?? new List<string>();
			this.Selected = new HashSet<string>((initString ?? string.Empty).Trim().Split(';').Where(this.Names.Contains));
		}

		/// <summary>
		/// 选中的权限
		/// </summary>
		public string InitString { get; set; }

		public List<string> Names { get; }

		public HashSet<string> Selected { get; }

		public void SaveModel()
		{
			this.InitString = string.Join(";", this.Names.Where(this.Selected.Contains));
		}
	}
}
