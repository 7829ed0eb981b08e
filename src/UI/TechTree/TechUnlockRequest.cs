/*
 * An event that carries the module whose tech unlock is requested.
 */
using ShipBuilding.Modules;

namespace UI.TechTree
{
	public class TechUnlockRequest : EventManager.IEvent
	{
		public TechUnlockRequest(Module module)
		{
			Module = module;
		}

		public Module Module { get; }
	}
}
