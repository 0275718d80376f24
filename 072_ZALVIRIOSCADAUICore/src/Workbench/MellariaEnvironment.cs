/*
 * Carries the HostProcess given at construction; code outside the class cannot replace it.
 */
namespace ZALVIRIO.SCADA.UICore.Workbench
{
	public class MellariaEnvironment
	{
		public HostProcess HostProcess { get; private set; }

		public MellariaEnvironment(HostProcess hostProcess)
		{
			this.HostProcess = hostProcess;
		}
	}
}
