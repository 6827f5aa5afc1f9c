using UnityEngine;


using GameSparkVO = GameDTO.GameSparkEvent.ProdCheatCheck;

public class PerformanceRendererToggle : MonoBehaviour
{
	protected Renderer[] renderers;
	protected ParticleSystem[] particles;
	
	/**
	* If the performance mark is lower than or equal to toggleMark, renderers and particle emission are disabled
	*/
	public float toggleMark = -1;
	
	void OnEnable()
    {
		// Inactive children are included and collected again on each enable, so children added
		// later are covered.
		renderers = transform.GetComponentsInChildren<Renderer>(true);
		particles = transform.GetComponentsInChildren<ParticleSystem>(true);
		
		// With the default toggleMark of -1, the toggle applies only to marks of -1 or less.
		bool isRendererToggleOn = (Manager<DevicePerformanceEvaluator>.Get().GetPerformanceMark() <= this.toggleMark);
		
		for(int i = 0; i < this.renderers.Length; ++i)
			this.renderers[i].enabled = !isRendererToggleOn;

		for(int i = 0; i < this.particles.Length; ++i)
		{
			ParticleSystem.EmissionModule emission = particles[i].emission;
			// Only emission is switched; the particle systems themselves are not stopped.
			emission.enabled = !isRendererToggleOn;
		}
    }
}
