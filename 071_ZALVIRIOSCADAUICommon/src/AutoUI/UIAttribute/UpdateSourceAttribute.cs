/*
 * Attribute choosing when a WPF binding writes back to its source; it defaults to LostFocus.
 */
using System;
using System.Windows.Data;
namespace ZALVIRIO.SCADA.UICommon.AutoUI.UIAttribute
{
    public class UpdateSourceAttribute : Attribute
    {
        public UpdateSourceTrigger UpdateSourceTrigger { get; set; } = UpdateSourceTrigger.LostFocus;
    }
}
