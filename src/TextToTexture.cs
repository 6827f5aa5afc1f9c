/*
 * Renders a text string into a RenderTexture by configuring a hidden TextMesh and an orthographic
 * camera, then rendering that camera once by hand. A Request carries the target texture, an
 * optional background, the text, a TextRenderPosition for framing and a TextRenderDefinition for
 * font, colors, size limits and outlines. FullfillRequest applies these settings, truncates the
 * text, shrinks it to fit widthBound, scales the outline widths to the chosen font size and
 * renders. It then detaches the target and hides the text again, so camera and text mesh stay
 * inactive between requests, as Awake sets them.
 */
using UnityEngine;
using System.Collections.Generic;

public class TextToTexture : MonoBehaviour
{
    public Camera renderCamera;
    public TextMesh textMesh;
    /// <summary>
    /// First and second TextMeshOutline on the text mesh, looked up on first use and kept
    /// afterwards.
    /// </summary>
    private TextMeshOutline innerOutline = null;
    private TextMeshOutline outerOutline = null;

    void Awake()
    {
        this.Initialize();
    }

    void Start()
    {

    }

    /// <summary>
    /// Keeps camera and text inactive so they only draw when a request renders them by hand.
    /// </summary>
    void Initialize()
    {
        this.renderCamera.gameObject.SetActive(false);

        this.textMesh.gameObject.SetActive(false);
    }

    /// <summary>
    /// Returns the text that was drawn, which may be shorter than the text passed in.
    /// </summary>
    public string RenderText( Request request )
    {
        return this.FullfillRequest( request );
    }

    string FullfillRequest( Request request )
    {
        // cameraSize sets the orthographic half-height, so a larger value frames more space and
        // makes the text smaller in the texture.
        this.renderCamera.orthographicSize = request.textPosition.cameraSize;
        this.textMesh.transform.localPosition = new Vector3( request.textPosition.offset.x, request.textPosition.offset.y, 0.0f );
        this.textMesh.anchor = request.textPosition.anchor;

        this.textMesh.characterSize = request.textDefinition.characterSize;
        // Line spacing, tab size, rich text and the character limit come from the request only
        // when changeAdvancedSettings is set; otherwise the static defaults are used (1.66, 0.66,
        // no rich text, 18 characters).
        if ( request.textDefinition.changeAdvancedSettings ) // Advanced ?
        {
            this.textMesh.lineSpacing = request.textDefinition.lineSpacing;
        }
        else
        {
            this.textMesh.lineSpacing = TextRenderDefinition.DEFAULT_LINE_SPACING;
        }
        this.textMesh.alignment = request.textDefinition.alignment;
        if ( request.textDefinition.changeAdvancedSettings ) // Advanced ?
        {
            this.textMesh.tabSize = request.textDefinition.tabSize;
        }
        else
        {
            this.textMesh.tabSize = TextRenderDefinition.DEFAULT_TAB_SIZE;
        }
        this.textMesh.fontStyle = request.textDefinition.fontStyle;
        if ( request.textDefinition.changeAdvancedSettings ) // Advanced ?
        {
            this.textMesh.richText = request.textDefinition.enableRichText;
        }
        else
        {
            this.textMesh.richText = TextRenderDefinition.DEFAULT_ENABLE_RICH_TEXT;
        }

        // The font material is assigned as sharedMaterial, so no per-renderer material copy is
        // created.
        Renderer renderer = this.textMesh.gameObject.GetComponent<Renderer>();
        renderer.sharedMaterial = request.textDefinition.fontMaterial;
        this.textMesh.font = request.textDefinition.font;

        this.textMesh.color = request.textDefinition.color;

        // force the textMesh.text to have a maximum number of characters
        int maxNumberOfCharcters = request.textDefinition.changeAdvancedSettings ? request.textDefinition.maxNumberOfCharacters : TextRenderDefinition.DEFAULT_MAX_NUMBER_OF_CHARACTER;
        // The truncated string is written back into request.text, so the caller's Request changes
        // too; for example, a 25 character text under the default limit keeps its first 18
        // characters.
        if ( request.text.Length > maxNumberOfCharcters )
        {
            request.text = request.text.Substring(0, maxNumberOfCharcters);
        }

        this.textMesh.text = request.text;

        // Activated before measuring, so renderer.bounds below reflect the text.
        this.textMesh.gameObject.SetActive( true );

        // Divides the outline size factor; when no font sizes are given it stays 1, so sizeFactor
        // then equals the text mesh's current font size.
        float maxFontSize = 1.0f;

        if( request.textDefinition.fontSizes != null && request.textDefinition.fontSizes.Count > 0 )
        {
            maxFontSize = request.textDefinition.fontSizes[request.textDefinition.fontSizes.Count - 1];

            // Width of the text at each font size with the unshrunk character size; the entry at i
            // - 1 is the floor for shrinking at size i.
            float[] rendererBoundsSizeToplimits = new float[request.textDefinition.fontSizes.Count];
            for( int i = 0; i < rendererBoundsSizeToplimits.Length; ++i )
            {
                // apply the font size
                this.textMesh.fontSize = request.textDefinition.fontSizes[i];

                rendererBoundsSizeToplimits[i] = renderer.bounds.size.x;
            }

            bool finish = false;
            // Example with {34, 48, 56}: at 56 the character size drops by 2% per pass while the
            // text is wider than it was at 48, and if it fits widthBound first, 56 is kept.
            // Otherwise 48 is tried the same way against the width at 34, and at 34 shrinking goes
            // on until the text fits.
            for( int i = rendererBoundsSizeToplimits.Length - 1; i >= 0 && !finish; --i )
            {
                // apply the font size
                this.textMesh.fontSize = request.textDefinition.fontSizes[i];

                if( i > 0 )
                {
                    float charSize = request.textDefinition.characterSize;
                    while( renderer.bounds.size.x > rendererBoundsSizeToplimits[ i - 1 ] )
                    {
                        this.textMesh.characterSize = charSize;
                        if( renderer.bounds.size.x <= request.textDefinition.widthBound )
                        {
                            finish = true;
                            break;
                        }

                        charSize *= 0.98f;
                    }
                }
                else
                {
                    float charSize = request.textDefinition.characterSize;
                    while( !finish )
                    {
                        this.textMesh.characterSize = charSize;
                        if( renderer.bounds.size.x <= request.textDefinition.widthBound )
                        {
                            finish = true;
                            break;
                        }

                        charSize *= 0.98f;
                    }
                }
            }
        }

        // keep the background texture
        if ( request.baseTexture != null )
        {
            // Passes the target, the base texture and blitMaterial to TextureBlitter.Blit before
            // the camera renders, so the text is drawn over the background.
            TextureBlitter.Blit( request.renderTexture, request.baseTexture, request.blitMaterial, true );
        }

        this.renderCamera.targetTexture = request.renderTexture;

        this.textMesh.gameObject.SetActive( true );

        // retrieve the outlines
        if ( innerOutline == null || outerOutline == null )
        {
            // Only the first two components count: the first is taken as the inner outline and the
            // second as the outer; if neither is found, the lookup repeats on the next request.
            TextMeshOutline[] outlines = this.textMesh.GetComponents<TextMeshOutline>();
            if ( outlines.Length > 0 )
            {
                this.innerOutline = outlines[0];
            }
            if ( outlines.Length > 1 )
            {
                this.outerOutline = outlines[1];
            }
        }

        // FIX for the OUTLINE SIZE
        float sizeFactor = 1.0f;
        if ( maxFontSize > 0.0f )
        {
            // Outlines scale with the chosen size relative to the largest; ending at 48 with a
            // maximum of 56 gives 0.857, so an outlineSize of 2 becomes about 1.71.
            sizeFactor = this.textMesh.fontSize / maxFontSize;
        }

        if ( this.innerOutline != null )
        {
            this.innerOutline.pixelSize = request.textDefinition.outlineSize * sizeFactor;
            this.innerOutline.outlineColor = request.textDefinition.outlineColor;
            this.innerOutline.Setup( request.textDefinition.showOutline );
        }

        if ( this.outerOutline != null )
        {
            this.outerOutline.pixelSize = request.textDefinition.outerOutlineSize * sizeFactor;
            this.outerOutline.outlineColor = request.textDefinition.outerOutlineColor;
            this.outerOutline.Setup( request.textDefinition.showOuterOutline );
        }

        // Renders once into the caller's texture, then clears the target so the camera no longer
        // points at it.
        this.renderCamera.Render();
        this.renderCamera.targetTexture = null;


        // Returns to the hidden state that Initialize set.
        this.textMesh.gameObject.SetActive( false );

        // last thing to do
        return this.textMesh.text;
    }

    /// <summary>
    /// Framing: orthographic camera size, the local x and y position of the text, and the TextMesh
    /// anchor.
    /// </summary>
    [System.Serializable]
    public class TextRenderPosition
    {
        public float cameraSize;
        public Vector2 offset;
        public TextAnchor anchor;

        public TextRenderPosition()
        {
        }

        /// <summary>
        /// Returns an independent copy, since every field is a value type.
        /// </summary>
        public TextRenderPosition Clone()
        {
            return new TextToTexture.TextRenderPosition() { cameraSize = this.cameraSize, offset = new Vector2( this.offset.x, this.offset.y ), anchor = this.anchor };
        }
    }

    [System.Serializable]
    public class TextRenderDefinition
    {
        /// <summary>
        /// Used in place of the matching fields below when changeAdvancedSettings is false.
        /// </summary>
        public static readonly float DEFAULT_LINE_SPACING = 1.66f;
        public static readonly float DEFAULT_TAB_SIZE = 0.66f;
        public static readonly int DEFAULT_MAX_NUMBER_OF_CHARACTER = 18;
        public static readonly bool DEFAULT_ENABLE_RICH_TEXT = false;
        public static readonly List<int> DEFAULT_FONT_SIZES = new List<int>() { 34, 48, 56 };

        public TextRenderDefinition()
        {
        }

        /// <summary>
        /// Copies fontSizes into a new list and copies the colors; fontMaterial and font are shared
        /// references, so both copies use the same assets, and a null fontSizes stays null.
        /// </summary>
        public TextRenderDefinition Clone()
        {
            TextRenderDefinition newTextRenderDefinition = new TextRenderDefinition();

            newTextRenderDefinition.changeAdvancedSettings = this.changeAdvancedSettings;
            newTextRenderDefinition.characterSize = this.characterSize;
            newTextRenderDefinition.lineSpacing = this.lineSpacing;
            newTextRenderDefinition.alignment = this.alignment;
            newTextRenderDefinition.tabSize = this.tabSize;

            newTextRenderDefinition.widthBound = this.widthBound;
            if ( this.fontSizes != null )
            {
                newTextRenderDefinition.fontSizes = new List<int>();
                for ( int i = 0; i < this.fontSizes.Count; ++i )
                {
                    newTextRenderDefinition.fontSizes.Add( this.fontSizes[i] );
                }
            }
            newTextRenderDefinition.maxNumberOfCharacters = this.maxNumberOfCharacters;

            newTextRenderDefinition.fontStyle = this.fontStyle;
            newTextRenderDefinition.enableRichText = this.enableRichText;
            newTextRenderDefinition.fontMaterial = this.fontMaterial;
            newTextRenderDefinition.font = this.font;
            newTextRenderDefinition.color = new Color( this.color.r, this.color.g, this.color.b, this.color.a );

            newTextRenderDefinition.showOutline = this.showOutline;
            newTextRenderDefinition.outlineSize = this.outlineSize;
            newTextRenderDefinition.outlineColor = new Color( this.outlineColor.r, this.outlineColor.g, this.outlineColor.b, this.outlineColor.a );
            newTextRenderDefinition.showOuterOutline = this.showOuterOutline;
            newTextRenderDefinition.outerOutlineSize = this.outerOutlineSize;
            newTextRenderDefinition.outerOutlineColor = new Color( this.outerOutlineColor.r, this.outerOutlineColor.g, this.outerOutlineColor.b, this.outerOutlineColor.a );

            return newTextRenderDefinition;
        }

        public bool changeAdvancedSettings;
        public float characterSize;
        public float lineSpacing;
        public TextAlignment alignment;
        public float tabSize;

        /// <summary>
        /// Largest rendered width, in world units as read from renderer.bounds, that the fitting
        /// loop shrinks the text to.
        /// </summary>
        public float widthBound;
        /// <summary>
        /// Candidate font sizes; fitting starts from the last entry, which also serves as the
        /// largest size for outline scaling.
        /// </summary>
        public List<int> fontSizes;
        public int maxNumberOfCharacters;

        public FontStyle fontStyle;
        public bool enableRichText;
        public Material fontMaterial;
        public Font font;
        public Color color;

        public bool showOutline;
        /// <summary>
        /// Outline widths before they are multiplied by sizeFactor.
        /// </summary>
        public float outlineSize = 1.0f;
        public Color outlineColor = Color.black;
        public bool showOuterOutline;
        public float outerOutlineSize = 1.0f;
        public Color outerOutlineColor = Color.black;
    }

    /// <summary>
    /// Everything one render needs; text is overwritten with its truncated form during rendering.
    /// </summary>
    [System.Serializable]
    public class Request
    {
        public Request()
        {

        }

        public RenderTexture renderTexture;
        public Texture2D baseTexture;
        public Material blitMaterial;
        public string text;
        public TextRenderPosition textPosition;
        public TextRenderDefinition textDefinition;
    }
}
