using UnityEngine;

/// <summary>
/// Careers stages config position extrapolator.
/// </summary>
public class CareerStagesConfigPosExtrapolator : MonoBehaviour
{
	/// <summary>
	/// Serialized public field; nothing in this class reads or writes it.
	/// </summary>
	public Transform buttonRootTr;
}
