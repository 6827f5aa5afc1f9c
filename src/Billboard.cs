using UnityEngine;

public class Billboard : MonoBehaviour
{
    public new Camera camera;

    void LateUpdate()
    {
        if (camera == null)
            return;

        transform.rotation = camera.transform.rotation;
    }
}
