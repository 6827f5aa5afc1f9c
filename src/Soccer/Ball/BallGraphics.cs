/*
 * Switches the ball's mesh material and trail tint between a customizable default and the red or
 * blue variants held in ballMats. Slot 0 is the default, slot 1 is used for blue and slot 2 for
 * red, so the team colours need at least three entries. updateBallGraphics clones slot 0 on first
 * use, so texture changes touch only this ball's copy.
 */
using UnityEngine;
using System.Collections;

namespace Soccer.Ball
{
    public class BallGraphics : MonoBehaviour
    {
        public bool ControlUiRotation = false;
        public Material[] ballMats;
        bool inited;

        void init()
        {
            // The copy replaces the shared asset in the array, so later ResetMaterial and
            // setMaterial(0) calls also use the customized copy.
            ballMats[0] = new Material( ballMats[0] );
            GetComponent<MeshRenderer>().material = ballMats[0];
            inited = true;
        }

        public void ResetMaterial()
        {
            GetComponent<MeshRenderer>().material = ballMats[0];
            GetComponent<TrailRenderer>().material.SetColor( "_TintColor", Color.white );
        }

        public void SetRedAndBlueBall( bool red )
        {
            GetComponent<MeshRenderer>().material = ballMats[red ? 2 : 1];
            // A non-red ball gets a blue trail tint and a red ball a red one.
            GetComponent<TrailRenderer>().material.SetColor( "_TintColor", red == false ? new Color( 0.0f, 0.27058825f, 1f, 1f ) : new Color( 0.8156863f, 0.09411765f, 0.12156863f ) );
        }

        public void SetRedAndBlueBallWithDelay(bool red, float delay)
        {
            StartCoroutine(SetRedAndBlueBallDelayed(red, delay));
        }

        IEnumerator SetRedAndBlueBallDelayed(bool red, float delay)
        {
            yield return new WaitForSeconds(delay);
            GetComponent<MeshRenderer>().material = ballMats[red ? 2 : 1];
            GetComponent<TrailRenderer>().material.SetColor("_TintColor", red == false ? new Color(0.0f, 0.27058825f, 1f, 1f) : new Color(0.8156863f, 0.09411765f, 0.12156863f));

        }
        public void setMaterial( int matId )
        {
            GetComponent<MeshRenderer>().material = ballMats[matId];
        }

        public void updateBallGraphics( BallCustomizationModelSO ballCustomizationSO )
        {
            if( !inited )
            {
                init();
            }

            // Writes the chosen texture and normal map into the cloned default material.
            ballMats[0].SetTexture( "_MainTex", ballCustomizationSO.mainTexture );
            ballMats[0].SetTexture( "_BumpMap", ballCustomizationSO.normal );
            // Only objects flagged with ControlUiRotation take the customization's preview
            // rotation.
            if( ControlUiRotation )
            {
                transform.localEulerAngles = ballCustomizationSO.UiCustomRotation;
            }
        }
    }
}
