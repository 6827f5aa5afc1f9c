/*
 * Raises a UnityEvent with the renderer's bounds once in Awake and again whenever the size of the
 * bounds changes. The check hooks into Camera.onPreRender, so it runs before each camera renders.
 */
using UnityEngine;
using UnityEngine.Events;

using GameSparkVO = GameDTO.GameSparkEvent.ProdCheatCheck;

[RequireComponent(typeof(Renderer))]
public class OnRendererBoundsChanged : MonoBehaviour
{
    [System.Serializable]
    public class ChangeEvent : UnityEvent<Bounds> { }

    [SerializeField]
    public ChangeEvent onChangeEvent = null;

    private Bounds bounds;
    private Renderer renderer;

    private void Awake()
    {
        this.renderer = this.GetComponent<Renderer>();

        this.bounds = this.renderer.bounds;

        if (this.onChangeEvent != null)
            this.onChangeEvent.Invoke(this.bounds);

        // The static event refers to this instance until OnDestroy removes the handler.
        Camera.onPreRender += OnPreRenderCamera;
    }

    private void OnDestroy()
    {
        Camera.onPreRender -= OnPreRenderCamera;
    }

    private void OnPreRenderCamera(Camera camera)
    {
        // Inactive objects are skipped, and the stored bounds are compared again once the object
        // is active.
        if (!this.gameObject.activeInHierarchy) return;

        // Only the size is compared, so a move with no resize fires nothing; with several cameras,
        // one change fires once because the stored bounds are updated.
        if (this.bounds.size != this.renderer.bounds.size)
        {
            this.bounds = this.renderer.bounds;

            if (this.onChangeEvent != null)
                this.onChangeEvent.Invoke(this.bounds);
        }
    }
}
