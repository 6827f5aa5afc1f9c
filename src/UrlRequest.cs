/*
 * Carries one request whose type picks the kind: images use a URL with success and failure
 * callbacks, products use type, quantity and id.
 */
using UnityEngine;
using System;

public class UrlRequest
{
	public enum RequestType
	{
		Image = 0,
		UserData = 1,
		Product = 2

	}
	public RequestType type;
	public string imageUrl;
	public Action<Texture2D,string> imageCallback;
	public Action<string> imageFailedCallback;
	
	public string productType;
	public int productQuantity;
	public string productId;
	public bool updatePlayerData;
}
