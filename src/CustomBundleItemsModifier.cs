/*
 * When the model's lowercased name is a key in the static weatherAffectedOldItems map, marks the
 * model as weather-affected. The mapped category is written into every appearance of the model and
 * of its related model specs. A model with no appearances first gets one new untinted appearance
 * that carries the category.
 */
using System.Collections.Generic;

public class CustomBundleItemsModifier
{
	/// <summary>
	/// Keys are matched against lowercased model names, so only lowercase keys can match. While the
	/// map is null, ModifyCustomizationItemModel changes nothing.
	/// </summary>
	public static Dictionary<string, string> weatherAffectedOldItems = null;


	public static void ModifyCustomizationItemModel(CharacterCustomizationModelSO characterCustomizationModel)
	{
		if (weatherAffectedOldItems != null && weatherAffectedOldItems.ContainsKey(characterCustomizationModel.name.ToLower()))
		{
			if (characterCustomizationModel.AppearancesList != null)
			{
				for (int i = 0; i < characterCustomizationModel.AppearancesList.Count; i++)
				{
					characterCustomizationModel.AppearancesList[i].weatherAffected = true;
					characterCustomizationModel.AppearancesList[i].defaultWeatherVariationsCategory = weatherAffectedOldItems[characterCustomizationModel.name.ToLower()];
				}
			}
			else
			{
				characterCustomizationModel.AppearancesList = new List<CharacterCustomizationModelSO.Appearance>();
			}
			// Reached both when the list was just created and when an existing list was empty;
			// either way the model ends with exactly one appearance.
			if (characterCustomizationModel.AppearancesList.Count == 0)
			{
				CharacterCustomizationModelSO.Appearance newAppearance = new CharacterCustomizationModelSO.Appearance();
				newAppearance.setTint = false;
				newAppearance.weatherAffected = true;
				newAppearance.defaultWeatherVariationsCategory = weatherAffectedOldItems[characterCustomizationModel.name.ToLower()];
				characterCustomizationModel.AppearancesList.Add(newAppearance);
			}


			// Related specs receive the category keyed by the parent model's name, not their own.
			// Specs whose list is null are skipped and get no default appearance.
			if (characterCustomizationModel.RelatedModelSpecsList != null)
			{
				for (int i = 0; i < characterCustomizationModel.RelatedModelSpecsList.Count; i++)
				{
					if (characterCustomizationModel.RelatedModelSpecsList[i].AppearancesList != null)
					{
						for (int j = 0; j < characterCustomizationModel.RelatedModelSpecsList[i].AppearancesList.Count; j++)
						{
							characterCustomizationModel.RelatedModelSpecsList[i].AppearancesList[j].weatherAffected = true;
							characterCustomizationModel.RelatedModelSpecsList[i].AppearancesList[j].defaultWeatherVariationsCategory = weatherAffectedOldItems[characterCustomizationModel.name.ToLower()];
						}
					}
				}
			}
		}
	}
}
