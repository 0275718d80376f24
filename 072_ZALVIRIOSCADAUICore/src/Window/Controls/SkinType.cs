/*
 * Skin choices for window controls: Default, Dark and Violet.
 */
namespace ZALVIRIO.SCADA.UICore.Window.Controls
{
	public enum SkinType
	{
		Default,
		Dark,
		Violet
	}
}
