/*
 * Animates one pooled image along a path from a start point to its controller's end point. Along
 * the way, the image moves on an arc to one side, with a noise offset, scale and alpha curves, and
 * a rotation. StartFloating copies randomized settings from the controller. The controller then
 * calls UpdateFloating each frame until it returns true.
 */
using UnityEngine;
using DALTETEC.Math;

public class UIFloatingImage : MonoBehaviour
{

    [HideInInspector]
    public UIFloatingImageController uiFloatingImageController;

    RectTransform rectTransform;
    ImageColor image;

    float startTime = 0f;
    float sinCoeff = 0f;
    float floatingDuration = 0f;

    Vector3 startPos;
    Vector3 startRotation;
    Vector3 endRotation;
    Vector3 noiseVector;

    float noiseDurationCoeff;

    UIFloatingImageController.EasingType InterpType;

    void Awake()
    {
        rectTransform = this.GetComponent<RectTransform>();
        image = this.GetComponent<ImageColor>();
    }

    public void StartFloating(float time, float floatingDuration)
    {
        this.startTime = time;
        this.floatingDuration = floatingDuration;
        // The arc height is random up to the controller's sinCoeff, and a random choice decides
        // which side of the path the arc falls on.
        this.sinCoeff = Random.Range(0f, uiFloatingImageController.sinCoeff);
        if (Random.Range(0f, 100f) > 50f) this.sinCoeff = -this.sinCoeff;

        // startPos is copied here, while endPos and the scale and alpha settings are read from the
        // controller on every update.
        this.startPos = uiFloatingImageController.startPos;
        this.startRotation = new Vector3(
            Random.Range(uiFloatingImageController.startRotationMin.x, uiFloatingImageController.startRotationMax.x),
            Random.Range(uiFloatingImageController.startRotationMin.y, uiFloatingImageController.startRotationMax.y),
            Random.Range(uiFloatingImageController.startRotationMin.z, uiFloatingImageController.startRotationMax.z)
        );
        this.endRotation = new Vector3(
            Random.Range(uiFloatingImageController.endRotationMin.x, uiFloatingImageController.endRotationMax.x),
            Random.Range(uiFloatingImageController.endRotationMin.y, uiFloatingImageController.endRotationMax.y),
            Random.Range(uiFloatingImageController.endRotationMin.z, uiFloatingImageController.endRotationMax.z)
        );
        this.noiseVector = new Vector3(
            Random.Range(uiFloatingImageController.noiseVectorMin.x, uiFloatingImageController.noiseVectorMax.x),
            Random.Range(uiFloatingImageController.noiseVectorMin.y, uiFloatingImageController.noiseVectorMax.y),
            Random.Range(uiFloatingImageController.noiseVectorMin.z, uiFloatingImageController.noiseVectorMax.z)
        );
        this.noiseDurationCoeff = uiFloatingImageController.noiseDurationCoeff;

        this.InterpType = uiFloatingImageController.InterpType;

        // The first frame is placed immediately, so the image doesn't show at a stale position.
        UpdateFloating();
    }

    public bool UpdateFloating()
    {
        float t = (TimeManager.time - startTime) / floatingDuration;
        // A finished image is left at its last pose. The caller hides it.
        if (t >= 1f) return true;
        // This builds a triangle wave that rises from 0 to 1 at the midpoint and falls back to 0.
        // For example, t = 0.25 and t = 0.75 both give 0.5.
        float tMirrorred = t <= 0.5f ? t * 2f : 1f - (t - 0.5f) * 2f;
        if (this.InterpType == UIFloatingImageController.EasingType.EaseInOutCirc)
        {
            // Only t is eased here. tMirrorred keeps using linear time.
            t = (float)DALTETECEasing.EaseInOutCirc(TimeManager.time - startTime, 0f, 1f, floatingDuration);
        }

        Vector3 dirVector = uiFloatingImageController.endPos - startPos;
        // Crossing the path direction with the forward axis gives a perpendicular. The sideways
        // offset peaks mid-flight at sinCoeff.
        Vector3 pos = startPos + dirVector * t + Vector3.Cross(dirVector.normalized, Vector3.forward) * tMirrorred * sinCoeff;
        Vector3 noisePos = new Vector3();
        if (noiseDurationCoeff > 0)
        {
            // The noise offset peaks at t = noiseDurationCoeff. With a value of 0.25, t = 0.125
            // gives 0.5, and t = 0.625 gives 1 - 0.375 / 0.75 = 0.5.
            float tForNoise = t <= noiseDurationCoeff ? t / noiseDurationCoeff : 1f - (t - noiseDurationCoeff) / (1f - noiseDurationCoeff);
            noisePos = tForNoise * noiseVector;
        }
        rectTransform.position = pos + noisePos;

        float scale;
        if (t <= 0.5f)
        {
            // The first half runs from startScale to middleScale. The second half uses 1 -
            // tMirrorred to run from middleScale to endScale. For example, t = 0.75 lands halfway
            // between middle and end.
            scale = uiFloatingImageController.startScale + (uiFloatingImageController.middleScale - uiFloatingImageController.startScale) * tMirrorred;
        }
        else
        {
            scale = uiFloatingImageController.middleScale + (uiFloatingImageController.endScale - uiFloatingImageController.middleScale) * (1f - tMirrorred);
        }
        rectTransform.localScale = Vector2.one * scale;

        float alpha;
        if (t <= 0.5f)
        {
            alpha = uiFloatingImageController.startAlpha + (uiFloatingImageController.middleAlpha - uiFloatingImageController.startAlpha) * tMirrorred;
        }
        else
        {
            alpha = uiFloatingImageController.middleAlpha + (uiFloatingImageController.endAlpha - uiFloatingImageController.middleAlpha) * (1f - tMirrorred);
        }
        // Only alpha changes. The image keeps its current RGB.
        image.ImgColor = new Color(image.ImgColor.r, image.ImgColor.g, image.ImgColor.b, alpha);

        // The rotation is a linear blend of Euler angles, not a quaternion interpolation.
        rectTransform.rotation = Quaternion.Euler(startRotation + (endRotation - startRotation) * t);

        return false;
    }
}
