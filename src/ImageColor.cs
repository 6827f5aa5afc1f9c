using UnityEngine;
using UnityEngine.UI;

public class ImageColor : MonoBehaviour
{
    private Image m_pImage;
    private Color m_kOldColor;
    public Color ImgColor = Color.white;

    // Use this for initialization
	private void Start ()
    {
        m_pImage = GetComponent<Image>();
	}
	
	// Update is called once per frame
	private void Update ()
    {
        // Applied every frame, so any other write to the image's color is overwritten.
        m_pImage.color = ImgColor;
	}
}
