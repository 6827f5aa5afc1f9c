// Warms up an object's assets on the GPU before it is first shown; headless there is no GPU, so nothing is uploaded.
using UnityEngine;

public static class AssetsGPUPreloader
{
	public static void PreloadObject(GameObject go)
	{
	}
}
