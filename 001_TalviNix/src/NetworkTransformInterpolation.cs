using UnityEngine;
using UnityEngine.Networking;

namespace TalviNix
{
	[DisallowMultipleComponent]
	public class NetworkTransformInterpolation : NetworkBehaviour
	{
		/// <summary>
		/// Empty on purpose; this component serializes nothing.
		/// </summary>
		void UNetVersion() {

		}

		// Called on the server to write data out to transports
		public override bool OnSerialize(NetworkWriter writer, bool forceAll) {
			bool dirty = false;
			// Always reports clean, so no state is ever written for this behaviour.
			return dirty;
		}

		// Called on the client to read data from the transport
		public override void OnDeserialize(NetworkReader reader, bool initialState) {

		}
	}
}
