/// <summary>
/// Links a slot id to its customization handler and records whether that handler finished
/// initializing.
/// </summary>
[System.Serializable]
public class CustomizationHandlerSlot
{
	public int slotId;
	public CharacterCustomizationHandler customizationHandler;
	public bool handlerInitialized;
}
