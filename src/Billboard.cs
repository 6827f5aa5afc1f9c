using UnityEngine;

public class Billboard : MonoBehaviour
{
    public new GameObject camera;

    void LateUpdate()
    {
        if (camera == null)
            return;

        transform.rotation = camera.transform.rotation;
    }
}
