/*
 * Shows and hides a particle system by clearing its live particles and switching emission. It also
 * records, when hiding, whether the system was playing, so showing it again restarts playback only
 * in that case.
 */
using UnityEngine;


using GameSparkVO = GameDTO.GameSparkEvent.ProdCheatCheck;

[RequireComponent (typeof (ParticleSystem))]
public class LayerParticle: LayerObject<ParticleSystem>
{
    private bool wasPlaying;
    public override void OnToggleVisibility(bool isVisible)
    {
	    if(layeredObj != null)
	    {
	        if (!isVisible) 
	        {
	            // Read only on hide; a show with no earlier hide finds false and does not start
	            // playback.
	            wasPlaying = layeredObj.isPlaying;
	        }
	        
	        layeredObj.Clear();
	        ParticleSystem.EmissionModule emission = layeredObj.emission;
	        emission.enabled = isVisible;
	        
	        if(isVisible && wasPlaying) 
	        {
	            layeredObj.Play();
	        }
	    }
    }
}
