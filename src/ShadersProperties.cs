// Names of the shader properties that scripts set on materials.
public static class ShadersProperties
{
	public const string frameId = "_Frame";
}
