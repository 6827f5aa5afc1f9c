/*
 * Serves sprites and textures from two inspector-filled lists keyed by string id, so every request
 * finishes before the load method returns. Each lookup is a linear scan that skips null entries
 * and null ids and stops at the first match. With duplicate ids the earliest entry wins, and a
 * null requested id never matches. Results go either to an IListener, which receives the whole
 * identifier, or to a callback given a success flag and the asset, with null on failure.
 */
using UnityEngine;
using System.Collections.Generic;

public class DynamicImageCacher : Manager<DynamicImageCacher> {
	
	[System.Serializable]
	public class SpriteIdentifier {
		public string id;
		public Sprite sprite;

		public SpriteIdentifier(string id, Sprite sprite) {
			this.id = id;
			this.sprite = sprite;
		}
	}

	[System.Serializable]
	public class TextureIdentifier {
		public string id;
		public Texture texture;

		public TextureIdentifier(string id, Texture texture) {
			this.id = id;
			this.texture = texture;
		}
	}

	/// <summary>
	/// Receives load results; for each request exactly one of the loaded or failed methods is
	/// called, and the failure methods get back the requested id.
	/// </summary>
	public interface IListener {
		void OnSpriteLoaded(SpriteIdentifier spriteIdentifier);
		void OnSpriteLoadingFailed(string id);

		void OnTextureLoaded(TextureIdentifier textureIdentifier);
		void OnTextureLoadingFailed(string id);
	}
	
	[SerializeField] public List<SpriteIdentifier> allSprites;

	[SerializeField] public List<TextureIdentifier> allTextures;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	public void LoadSpriteWithID(IListener listener, string id) {
		for (int i = 0 ; i < allSprites.Count ; i++) {
			if (allSprites[i] != null && allSprites[i].id != null && allSprites[i].id.Equals(id)) {
				listener.OnSpriteLoaded(allSprites[i]);
				return;
			}
		}
		//No image found -> failed
		listener.OnSpriteLoadingFailed(id);
	}

	public void LoadSpriteWithID(string id, System.Action<bool, Sprite> callback) {
		for (int i = 0 ; i < allSprites.Count ; i++) {
			if (allSprites[i] != null && allSprites[i].id != null && allSprites[i].id.Equals(id)) {
				callback(true, allSprites[i].sprite);
				return;
			}
		}
		//No image found -> failed
		callback(false, null);
	}


	public void LoadTextureWithID(IListener listener, string id) {
		for (int i = 0 ; i < allTextures.Count ; i++) {
			if (allTextures[i] != null && allTextures[i].id != null && allTextures[i].id.Equals(id)) {
				listener.OnTextureLoaded(allTextures[i]);
				return;
			}
		}
		//No image found -> failed
		listener.OnTextureLoadingFailed(id);
	}

	public void LoadTextureWithID(string id, System.Action<bool, Texture> callback) {
		for (int i = 0 ; i < allTextures.Count ; i++) {
			if (allTextures[i] != null && allTextures[i].id != null && allTextures[i].id.Equals(id)) {
				callback(true, allTextures[i].texture);
				return;
			}
		}
		//No image found -> failed
		callback(false, null);
	}

	public void StopAllRequests(IListener listener) {

	}

	public void StopRequest(IListener listener, string id) {

	}



	//Loaded resource getter
	public Sprite GetLoadedSprite(string id) {
		// Returns null both when no entry matches and when the matching entry holds a null sprite,
		// so callers cannot tell these apart.
		for (int i = 0 ; i < allSprites.Count ; i++) {
			if (allSprites[i] != null && allSprites[i].id != null && allSprites[i].id.Equals(id)) {
				return allSprites[i].sprite;
			}
		}
		return null;
	}

	public Texture GetLoadedTexture(string id) {
		for (int i = 0 ; i < allTextures.Count ; i++) {
			if (allTextures[i] != null && allTextures[i].id != null && allTextures[i].id.Equals(id)) {
				return allTextures[i].texture;
			}
		}
		return null;
	}



}
