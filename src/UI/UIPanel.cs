// A UI panel: tells UIRoot when it becomes active or inactive, with its particles order and whether it takes inputs.
using UnityEngine;

public class UIPanel : MonoBehaviour
{
	public int particlesOrderInLayerAllowed = -1;
	public bool hasInputs = true;
	public bool avoidParticlesCheck;

	void OnEnable()
	{
		if (UIRoot.Instance != null)
			UIRoot.Instance.OnPanelActivation(this);
	}

	void OnDisable()
	{
		if (UIRoot.Instance != null)
			UIRoot.Instance.OnPanelDeactivation(this);
	}
}
