/*
 * Passes this object's per-weather sky colours to the WeatherManager singleton each time it is
 * enabled.
 */
using UnityEngine;

public class CustomSky : MonoBehaviour
{
    public WeatherManager.SkyColorByWeather[] weatherSkyColors;
    

    private void OnEnable()
    {
        WeatherManager.Instance.SetupSkyColors(weatherSkyColors);
    }
    
}
