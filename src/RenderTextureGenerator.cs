/*
 * Creates square RenderTextures whose size and settings come from named config groups. Each named
 * group holds an array of RTGroup entries indexed by a performance level. Initialize, run once on
 * first use, copies the serialized groups into a dictionary and picks the level from system
 * memory. GenerateRenderTexture then picks the entry for that level, applies its size modifier,
 * and builds the texture. Each call returns a new texture that this class does not keep.
 */
using UnityEngine;
using System;
using UnityEngine.Rendering;
using System.Collections.Generic;


using GameSparkVO = GameDTO.GameSparkEvent.ProdCheatCheck;

public class RenderTextureGenerator: Manager<RenderTextureGenerator>
{
	[System.Serializable]
	public class RTGroup
	{
		public SizeModifier sizeModifier; 
		public int defaultMaxSize;
		public int defaultMinSize;
		public RenderTextureFormat renderTextureFormat;
		public bool useMipMaps;
		public TextureWrapMode wrapMode;
		public FilterMode filterMode;
		public int anisoLevel;
		public int antiAliasing;
	}
	
	[System.Serializable]
	public class RTPerfGroup
	{
		public string groupName;
		
		[SerializeField]
		public RTGroup[] groups;
	}
	
	[SerializeField]
	public List<RTPerfGroup> RTPerfGroups;
	
	/// <summary>
	/// The OrMin and OrMax variants clamp the scaled size: OrMax clamps down to maxSize, and OrMin
	/// clamps up to minSize.
	/// </summary>
	public enum SizeModifier {FullSize, FullSizeOrMax, HalfSize, HalfSizeOrMin, HalfHalfSize, HalfHalfSizeOrMin};
	
	private bool initialized = false;
	private Dictionary<string, RTGroup[]> allRTGroups;
	private int perfLevel;
	
	public void Initialize()
	{
		if(this.initialized)
			return;

		perfLevel = 0;
		this.allRTGroups = new Dictionary<string, RTGroup[]>();
		
		for(int i = 0; i < this.RTPerfGroups.Count; ++i)
		{
			// Groups with a null name or no entries are skipped, and for a duplicate name the
			// first one wins.
			if(RTPerfGroups[i].groupName != null && RTPerfGroups[i].groups != null && RTPerfGroups[i].groups.Length > 0 && !allRTGroups.ContainsKey(RTPerfGroups[i].groupName))
				this.allRTGroups.Add(RTPerfGroups[i].groupName, RTPerfGroups[i].groups);
		}
		
		// systemMemorySize is reported in megabytes, so devices under about 1 GB use level 1.
		if(SystemInfo.systemMemorySize < 1000)
		{
			// really bad
			this.SetPerfLevel(1);
		} 
		else
		{
			this.SetPerfLevel(0);
		}

		this.initialized = true;
	}

	/// <summary>
	/// Initialize resets the level, so a call made before initialization is overwritten; calls made
	/// afterward affect later textures.
	/// </summary>
	public void SetPerfLevel(int perfLevel)
	{
		this.perfLevel = perfLevel;
	}

	public RenderTexture GenerateRenderTexture(int desiredSize)
	{
		if(!this.initialized)
		{
			this.Initialize();
		}
		
		// The fallback is a plain ARGB32 texture of the requested size with no depth buffer.
		return new RenderTexture(desiredSize, desiredSize, 0, RenderTextureFormat.ARGB32);
	}

	public RenderTexture GenerateRenderTexture(int desiredSize, string rtGroup, int minSize = -1, int maxSize = -1)
	{
		if(!this.initialized)
		{
			this.Initialize();
		}
		
		if(this.allRTGroups.ContainsKey(rtGroup))
		{
			// A level beyond the array uses its last entry: with level 1 and a one-entry array,
			// entry 0 is used.
			int groupEntryIdx = Mathf.Min(this.perfLevel, this.allRTGroups[rtGroup].Length - 1);
			RTGroup rtg = this.allRTGroups[rtGroup][groupEntryIdx];
			
			// A negative minimum or maximum means "use the group default."
			if(minSize < 0)
				minSize = rtg.defaultMinSize;
			if(maxSize < 0)
				maxSize = rtg.defaultMaxSize;
			
			return this.GetTextureForGroup(rtg, desiredSize, minSize, maxSize);
		}
		else
		{
			// fallback
			return GenerateRenderTexture(desiredSize);
		}
		
	}

	private RenderTexture GetTextureForGroup(RTGroup rtGroup, int size, int minSize, int maxSize)
	{
		int targetSize = 0;
		
		// For size 512: FullSize gives 512, FullSizeOrMax with max 256 gives 256, HalfSize gives
		// 256, HalfSizeOrMin with min 300 gives 300, and HalfHalfSize gives 128. FullSize and
		// HalfSize ignore both limits.
		switch(rtGroup.sizeModifier)
		{
			case SizeModifier.FullSizeOrMax:
				targetSize = Mathf.Min(size, maxSize);
				break;
			case SizeModifier.HalfSize:
				targetSize = (int)((float)size / 2.0f);
				break;
			case SizeModifier.HalfSizeOrMin:
				targetSize = Mathf.Max((int)((float)size / 2.0f), minSize);
				break;
			case SizeModifier.HalfHalfSize:
				targetSize = (int)((float)size / 4.0f);
				break;
			case SizeModifier.HalfHalfSizeOrMin:
				targetSize = Mathf.Max((int)((float)size / 4.0f), minSize);
				break;
			case SizeModifier.FullSize:
			default:
				targetSize = size;
				break;
		}
		
		RenderTexture rt = new RenderTexture(targetSize, targetSize, 0, rtGroup.renderTextureFormat);
		rt.useMipMap = rtGroup.useMipMaps;
		// The same flag both enables mipmaps and turns on their automatic generation.
		rt.autoGenerateMips = rtGroup.useMipMaps;
		rt.wrapMode = rtGroup.wrapMode;
		rt.filterMode = rtGroup.filterMode;
		rt.anisoLevel = rtGroup.anisoLevel;
		rt.antiAliasing = rtGroup.antiAliasing;
		
		return rt;
	}
}
