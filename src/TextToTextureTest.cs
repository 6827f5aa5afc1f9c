/*
 * Inspector-driven check for TextToTexture: Test builds a Request from the serialized fields and
 * renders it. The position and definition objects are passed by reference rather than cloned, and
 * the returned text is not kept.
 */
using UnityEngine;

public class TextToTextureTest : MonoBehaviour
{
    public TextToTexture textToTextureScript;

    public RenderTexture renderTexture;
    public string text;
    public Texture2D baseTexture;
    public Material blitMaterial;

    [SerializeField] public TextToTexture.TextRenderPosition textPosition;
    [SerializeField] public TextToTexture.TextRenderDefinition textDefinition;

    public void Test()
    {
        TextToTexture.Request request = new TextToTexture.Request();
        request.renderTexture = this.renderTexture;
        request.text = this.text;
        request.baseTexture = this.baseTexture;
        request.blitMaterial = this.blitMaterial;
        request.textPosition = this.textPosition;
        request.textDefinition = this.textDefinition;

        this.textToTextureScript.RenderText( request );
    }
}
