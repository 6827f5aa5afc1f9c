/*
 * Sets Unity's global maximum shader LOD from the device performance mark that
 * DevicePerformanceEvaluator reports, never going below the inspector value minShaderLOD. The
 * off-game and in-game paths each clamp the mark to their own range, scale it by
 * maxShaderLodVariation, subtract one, and add the result to minShaderLOD.
 */
using UnityEngine;

/// <summary>
/// Graphic performance manager. This class sets the maximum shader LOD according to the
/// performance mark provided by the DevicePerformanceEvaluator.
/// </summary>
public class GraphicPerformanceManager : MonoBehaviour 
{
	/// <summary>
	/// Set by the first Awake only; later instances leave it unchanged.
	/// </summary>
	public static GraphicPerformanceManager Instance;  // instance

    public const float minOffGameMark = 1f;
    public const float maxOffGameMark = 1f;
    public const float minInGameMarkiOS = 0f;
    public const float minInGameMarkAndroid = 0f;
    public const float maxInGameMarkiOS = 1f;
    public const float maxInGameMarkAndroid = 0.66f;

    /// <summary>
    /// Returns the Android cap for every platform, so in-game marks are clamped to 0..0.66.
    /// </summary>
    public float maxInGameMark
    {
        get
        {
            return maxInGameMarkAndroid;
        }
    }

    public float minInGameMark { get { return 0f;} }

    public const float maxShaderLodVariation = 3f;

	public int minShaderLOD;

	void Awake () 
	{
        if (Instance == null)
        {
            Instance = this;
        }
	}
	
	public void OnSetupForOffGame(bool value)
	{                
		if (value)
		{                      
			// Both off-game bounds are 1, so t is 1 whatever the mark is: var = RoundToInt(3 * 1)
			// - 1 = 2, and the LOD becomes minShaderLOD + 2.
			float t =  Mathf.Clamp(Manager<DevicePerformanceEvaluator>.Get().GetPerformanceMark(), minOffGameMark, maxOffGameMark);
			int var = Mathf.RoundToInt(maxShaderLodVariation * t) - 1;

			Shader.globalMaximumLOD = Mathf.Max(minShaderLOD, minShaderLOD + var);
		}
	}    
	
	public void OnStartGame()
	{
		// Here t lies in 0..0.66. A mark of 0 gives var -1, which Max lifts back to minShaderLOD.
		// A mark of 0.66 gives RoundToInt(1.98) - 1 = 1.
		float t = Mathf.Clamp(Manager<DevicePerformanceEvaluator>.Get().GetPerformanceMark(), minInGameMark, maxInGameMark);
		int var = Mathf.RoundToInt(maxShaderLodVariation * t) - 1;

		    Shader.globalMaximumLOD = Mathf.Max(minShaderLOD, minShaderLOD + var);
    }
	
}
