/*
 * Serializable set of three flags, x, y and z, each true by default.
 */
using System;

namespace Soccer.Goalkeeper
{
	[Serializable]
	public class UseBounceForce  {
		
		public bool x = true;
		public bool y = true;
		public bool z = true;
		
	}
}
