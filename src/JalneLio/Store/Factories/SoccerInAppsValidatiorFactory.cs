// The game's factory of its in-app purchase validator: the server validator, added to the in-app manager's object.
using JalneLio.Validation;
using JalneLio.Validation.Implementations;
using UnityEngine;

namespace JalneLio.Store.Factories
{
	public class SoccerInAppsValidatiorFactory
	{
		public ValidatorImplementation CreateValidator(GameObject owner)
		{
			return owner.AddComponent<SoccerServerInappValidator>();
		}
	}
}
