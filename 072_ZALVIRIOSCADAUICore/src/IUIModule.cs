/*
 * Contract for a UI module: id, display name, init and close.
 */
namespace ZALVIRIO.SCADA.UICore
{
	public interface IUIModule
	{
		string Id
		{
			get;
			set;
		}

		string DisplayName
		{
			get;
			set;
		}

		void Init(params object[] paramers);

		void Close();

	}
}
