using System;
using System.Collections.Generic;
using UnityEngine;

public class WeatherManager : MonoBehaviour
{
    public enum WeatherType
    {
        Sunny,
        Rain,
        Snow
    }

    public enum ParamType
    {
        Float,
        Texture,
        ShaderWithTexture
    }

    [Serializable]
    public class MaterialParam
    {
        public ParamType paramType;
        public string paramId;
        public float floatValue;
        public Shader shader;
        public Texture texture;

        public MaterialParam Clone()
        {
            return (MaterialParam)MemberwiseClone();
        }
    }

    [Serializable]
    public class MaterialVariation
    {
        public WeatherType weatherType;
        public List<MaterialParam> materialParams;

        public MaterialVariation Clone()
        {
            MaterialVariation clone = new MaterialVariation();
            clone.weatherType = weatherType;
            if (materialParams != null)
                clone.materialParams = materialParams.ConvertAll(p => p.Clone());
            return clone;
        }
    }

    [Serializable]
    public class MaterialVariationsCategory
    {
        public string name;
        public List<MaterialVariation> variations;
    }

    [Serializable]
    public class SkyColorByWeather
    {
        public WeatherType weatherType;
        public Color skyColor = Color.white;
    }

    [Serializable]
    public class WeatherEffect
    {
        public WeatherType weatherType;
        public GameObject effect;
    }

    public class StadiumWP
    {
        public string weatherType;
        public int weatherProbability;
    }

    public static Dictionary<string, string> weatherNameFallbacks;

    private static WeatherManager instance;

    public static WeatherManager Instance
    {
        get
        {
            if (instance == null)
            {
                GameObject go = new GameObject("WeatherManager");
                DontDestroyOnLoad(go);
                instance = go.AddComponent<WeatherManager>();
            }
            return instance;
        }
    }

    public List<MaterialVariationsCategory> variationsCategories;
    public string ballsVariationsCategory = "Ball";
    public WeatherEffect[] weatherEffects;

    [NonSerialized] public Dictionary<int, List<StadiumWP>> CareeWPS;
    [NonSerialized] public float CareerUpdateInterval = 8f;
    [NonSerialized] public int minLevel = 4;

    private WeatherType currentWeather = WeatherType.Sunny;
    private SkyColorByWeather[] skyColors;

    void Awake()
    {
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
    }

    public static WeatherType WeatherFromString(string weather)
    {
        if (string.IsNullOrEmpty(weather))
            return WeatherType.Sunny;

        string name = weather.Capitalize();
        WeatherType type;
        if (Enum.TryParse(name, out type))
            return type;

        string fallback;
        if (weatherNameFallbacks != null && weatherNameFallbacks.TryGetValue(name, out fallback) && Enum.TryParse(fallback, out type))
            return type;

        return WeatherType.Sunny;
    }

    public WeatherType GetWeatherType()
    {
        return currentWeather;
    }

    public WeatherType GetWeatherTypeFromRandomList(List<StadiumWP> list)
    {
        if (list == null || list.Count == 0)
            return WeatherType.Sunny;

        int total = 0;
        foreach (StadiumWP wp in list)
            total += Mathf.Max(0, wp.weatherProbability);

        int roll = UnityEngine.Random.Range(0, Mathf.Max(total, 100));
        foreach (StadiumWP wp in list)
        {
            roll -= Mathf.Max(0, wp.weatherProbability);
            if (roll < 0)
                return WeatherFromString(wp.weatherType);
        }
        return WeatherType.Sunny;
    }

    public void SetWeatherType(WeatherType type)
    {
        currentWeather = type;

        if (weatherEffects != null)
        {
            foreach (WeatherEffect weatherEffect in weatherEffects)
            {
                if (weatherEffect.effect != null)
                    weatherEffect.effect.SetActive(weatherEffect.weatherType == type);
            }
        }

        ApplySkyColor();
    }

    public void ResetWeather(bool updateCharacters)
    {
        SetWeatherType(WeatherType.Sunny);
        if (updateCharacters)
            SetupAutoConfigurableCharacters();
    }

    public void SetupSkyColors(SkyColorByWeather[] colors)
    {
        skyColors = colors;
        ApplySkyColor();
    }

    void ApplySkyColor()
    {
        if (skyColors == null)
            return;

        foreach (SkyColorByWeather sky in skyColors)
        {
            if (sky.weatherType == currentWeather)
                RenderSettings.ambientSkyColor = sky.skyColor;
        }
    }

    public void OnPlayerPositionChanged(Transform striker, bool isPlayer, bool follow)
    {
        if (!isPlayer || !follow || weatherEffects == null)
            return;

        foreach (WeatherEffect weatherEffect in weatherEffects)
        {
            if (weatherEffect.effect != null && weatherEffect.weatherType == currentWeather)
            {
                weatherEffect.effect.transform.position = striker.position;
                weatherEffect.effect.transform.rotation = striker.rotation;
            }
        }
    }

    public void SetupAutoConfigurableCharacters(bool onlyChanged = false)
    {
        foreach (CharacterCustomizationHandler handler in FindObjectsOfType<CharacterCustomizationHandler>())
        {
            List<CharacterCustomizationHandler.WeatherAffectedMaterialData> materials = handler.GetWeatherAffectedMaterials();
            if (materials == null)
                continue;

            foreach (CharacterCustomizationHandler.WeatherAffectedMaterialData data in materials)
            {
                if (onlyChanged && data.currentType == currentWeather)
                    continue;
                if (data.renderer == null || data.materialIdx >= data.renderer.materials.Length)
                    continue;

                List<MaterialParam> parameters = data.GetParamsForWeather(currentWeather) ?? GetCategoryParams(data.defaultWeatherVariationsCategory, currentWeather);
                Material material = data.renderer.materials[data.materialIdx];
                if (data.defaultMaterialParams == null)
                    data.defaultMaterialParams = new List<MaterialParam>();

                if (parameters != null)
                {
                    foreach (MaterialParam param in parameters)
                    {
                        if (!data.HasDefaultParam(param.paramType, param.paramId))
                            data.defaultMaterialParams.Add(ReadParam(material, param));
                    }
                }
                ApplyParams(material, data.defaultMaterialParams);
                ApplyParams(material, parameters);
                data.currentType = currentWeather;
            }
        }
    }

    public void SetupAutoConfigurableBalls()
    {
        List<MaterialParam> parameters = GetCategoryParams(ballsVariationsCategory, currentWeather);
        if (parameters == null)
            return;

        foreach (Soccer.Ball.BallGraphics ball in FindObjectsOfType<Soccer.Ball.BallGraphics>())
        {
            MeshRenderer meshRenderer = ball.GetComponent<MeshRenderer>();
            if (meshRenderer != null)
                ApplyParams(meshRenderer.material, parameters);
        }
    }

    List<MaterialParam> GetCategoryParams(string category, WeatherType weather)
    {
        if (string.IsNullOrEmpty(category) || variationsCategories == null)
            return null;

        foreach (MaterialVariationsCategory variationsCategory in variationsCategories)
        {
            if (variationsCategory.name != category || variationsCategory.variations == null)
                continue;

            foreach (MaterialVariation variation in variationsCategory.variations)
            {
                if (variation.weatherType == weather)
                    return variation.materialParams;
            }
        }
        return null;
    }

    static MaterialParam ReadParam(Material material, MaterialParam param)
    {
        MaterialParam current = param.Clone();
        switch (param.paramType)
        {
            case ParamType.Float:
                current.floatValue = material.GetFloat(param.paramId);
                break;
            case ParamType.Texture:
                current.texture = material.GetTexture(param.paramId);
                break;
            case ParamType.ShaderWithTexture:
                current.shader = material.shader;
                current.texture = material.GetTexture(param.paramId);
                break;
        }
        return current;
    }

    static void ApplyParams(Material material, List<MaterialParam> parameters)
    {
        if (parameters == null)
            return;

        foreach (MaterialParam param in parameters)
        {
            switch (param.paramType)
            {
                case ParamType.Float:
                    material.SetFloat(param.paramId, param.floatValue);
                    break;
                case ParamType.Texture:
                    material.SetTexture(param.paramId, param.texture);
                    break;
                case ParamType.ShaderWithTexture:
                    if (param.shader != null)
                        material.shader = param.shader;
                    material.SetTexture(param.paramId, param.texture);
                    break;
            }
        }
    }
}
