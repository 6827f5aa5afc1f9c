/*
 * Builds a projected shadow. It places itself back along a directional light from root, draws
 * selected renderers with drawMaterial into a RenderTexture, and shows that texture on a receiver
 * mesh laid on the ground. The drawing is done by a command buffer attached to the main camera.
 * Initialise runs on the first enable and collects renderers under the parent whose layers are in
 * casters. A pre-render hook repositions the camera each main-camera frame and recomputes the
 * receiver's footprint only when the light rotation or root's parent transform changed. A
 * post-render hook rebuilds the buffer. Hooks and buffer are added on enable and removed on
 * disable.
 */
using System;
using Soccer.Cameras;
using UnityEngine;
using UnityEngine.Rendering;


namespace Soccer.Stage
{
    [AddComponentMenu("Soccer/Stage/ShadowMapCamera")]
    public class ShadowMapCamera : MonoBehaviour
    {
        public LayerMask casters;
        public Light dirLight;
        public RenderTexture texture;
        public Material material;
        public Material drawMaterial;
        public Transform root;
        public float offset; 
        public float orthographicSize;
        public MeshRenderer reciverMesh;

        /// <summary>
        /// Renderers under the parent, kept only if their layer is in casters; order is not
        /// preserved by the filtering.
        /// </summary>
        protected Renderer[] castersList;
        protected CommandBuffer commandBuffer;
        protected RenderTargetIdentifier targetTexture;
        protected Vector3 lastLightEuler;
        protected Vector3 lastParentPos;
        protected Vector3 lastParentEuler;
        /// <summary>
        /// Guards Initialise so re-enabling neither refilters the list nor creates another command
        /// buffer.
        /// </summary>
        protected bool inited = false;

        /// <summary>
        /// Three corners of this camera's square view, projected to the ground along its view
        /// direction; receiver width and height are measured between them.
        /// </summary>
        protected Vector3[] groundPoints = new Vector3[3];

        private void Initialise()
        {
            // The true argument includes inactive children, so casters switched on later are
            // already listed.
            castersList = transform.parent.gameObject.GetComponentsInChildren<Renderer>(true);
            
            // Walks backwards so the last element swapped into slot i has already been checked;
            // shrinking by one then drops the duplicate.
            for (int i = castersList.Length - 1; i >= 0; i--)
            {
                // Example: a renderer on layer 8 gives mask 256 and is removed unless bit 8 of
                // casters is set.
                int layerMask = 1 << castersList[i].gameObject.layer;
                
                if ((casters & layerMask) == 0)
                {
                    int lastIndex = castersList.Length - 1;
                    castersList[i] = castersList[lastIndex];
                    Array.Resize(ref castersList, lastIndex);
                }   
            }

            // The property block points the receiver's _MainTex at the shadow texture after its
            // material is assigned.
            MaterialPropertyBlock block = new MaterialPropertyBlock();
            
            block.SetTexture("_MainTex", texture);
            reciverMesh.material = material;
            reciverMesh.SetPropertyBlock(block);

            targetTexture = new RenderTargetIdentifier(texture);
            commandBuffer = new CommandBuffer();

            inited = true;
        }
        

        private void OnCameraPreRender(Camera camera)
        {
            // The hooks fire for every camera, so only the CameraManager's camera is handled, and
            // only while this object is active in the hierarchy.
            if (camera != CameraManager.Instance.cam || !gameObject.activeInHierarchy)
                return;

            // A full recompute of receiver scale and rotation runs only when the light rotation or
            // root's parent position or rotation changed since the last one. Otherwise only
            // positions follow root.
            if (lastLightEuler != dirLight.transform.eulerAngles || lastParentPos != root.parent.position || lastParentEuler != root.parent.eulerAngles)
            {
                SetupForNextFrame();
                lastLightEuler = dirLight.transform.eulerAngles;
                lastParentEuler = root.parent.eulerAngles;
                lastParentPos = root.parent.position;
            }
            else
            {
                SetupPositions();
            }
        }

        void OnCameraPostRender(Camera camera)
        {
            if (camera != CameraManager.Instance.cam || !gameObject.activeInHierarchy)
                return;

            // Rebuilding after each main-camera render keeps the buffer's view matrix matching
            // where SetupPositions last placed this transform.
            SetupCommandBuffer();
        }

        private void SetupForNextFrame()
        {
            SetupPositions();
            SetupProjectedPlane();
            
            // Width runs from corner 1 to 2 and height from 0 to 2. Example: a light straight down
            // with orthographicSize 5 gives 10 by 10; tilting the light stretches them.
            Vector3 scaleThisFrame = new Vector3((groundPoints[1] - groundPoints[2]).magnitude, (groundPoints[0] - groundPoints[2]).magnitude, 1);
            SetGlobalScale(reciverMesh.transform, scaleThisFrame);
            // A pitch of 90 lays the receiver flat; the Z term turns it about the vertical by this
            // transform's yaw.
            reciverMesh.transform.eulerAngles = new Vector3(90, 0, -transform.eulerAngles.y);
        }

        private void SetupProjectedPlane()
        {
            Vector3 direction = transform.rotation * Vector3.forward;

            // Corners at (-up,+right), (+up,-right) and (+up,+right) times orthographicSize;
            // corner 2 is shared by both measured edges.
            groundPoints = new[]
            {
                transform.position - transform.up * orthographicSize + transform.right * orthographicSize,
                transform.position + transform.up * orthographicSize - transform.right * orthographicSize,
                transform.position + transform.up * orthographicSize + transform.right * orthographicSize
            };

            for (int i = 0; i < groundPoints.Length; i++)
            {
                groundPoints[i] = GetProjectedVector(groundPoints[i], direction);
            }
        }

        private void SetupPositions()
        {
            // Backs off from root by offset against the light direction and copies the light's
            // pitch and yaw, dropping roll, so this camera looks at root along the light.
            transform.position = new Vector3(root.position.x, root.position.y, root.position.z) - dirLight.transform.forward * offset;
            transform.rotation = Quaternion.Euler(dirLight.transform.eulerAngles.x, dirLight.transform.eulerAngles.y, 0);
            // Moves along the light's forward by height / |forward.y| to reach ground level.
            // Example: height 10 and forward.y -0.5 travel 20 units. y is then pinned just above
            // the ground at 0.01.
            Vector3 resultingReceiverPosition = transform.position + dirLight.transform.forward * (transform.position.y / Mathf.Abs(dirLight.transform.forward.y));
            resultingReceiverPosition.y = 0.01f;
            reciverMesh.transform.position = resultingReceiverPosition;
        }

        void SetupCommandBuffer()
        {
            // The view matrix is the inverse of this pose. Negating its third row flips Z, since a
            // Unity view space looks down negative Z while the transform faces positive Z.
            Matrix4x4 view = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one);
            view = view.inverse;

            view.m20 *= -1;
            view.m21 *= -1;
            view.m22 *= -1;
            view.m23 *= -1;

            // A square box of half-size orthographicSize, reaching 100 units along the light.
            Matrix4x4 proj = Matrix4x4.Ortho(-orthographicSize, orthographicSize, -orthographicSize, orthographicSize, 0, 100);

            commandBuffer.Clear();
            commandBuffer.SetViewProjectionMatrices(view, proj);
            commandBuffer.SetRenderTarget(targetTexture);

            // Clears colour but not depth, so texels no caster covers stay white.
            commandBuffer.ClearRenderTarget(false, true, new Color(1f, 1f, 1f, 1f)); //clear to white

            foreach (Renderer rend in castersList)
            {
                // Checks activeSelf, not activeInHierarchy, so a caster under an inactive parent
                // is still drawn.
                if (rend.gameObject.activeSelf)
                    commandBuffer.DrawRenderer(rend, drawMaterial);
            }
        }

        private Vector3 GetProjectedVector(Vector3 startPos, Vector3 direction)
        {
            // k carries startPos down to y = 0 along direction. Example: y 4 with direction.y -0.5
            // gives k = 8. The result's y is fixed at 0.01.
            float k = Mathf.Abs(startPos.y / direction.y);
            return new Vector3(startPos.x + direction.x*k, 0.01f, startPos.z + direction.z*k);
        }

        public void SetGlobalScale(Transform transform, Vector3 globalScale)
        {
            // Resetting localScale first makes lossyScale equal the parent's world scale; dividing
            // then yields the wanted world scale. Example: parent 2 and target 10 give local 5.
            transform.localScale = Vector3.one;
            transform.localScale = new Vector3(globalScale.x / transform.lossyScale.x, globalScale.y / transform.lossyScale.y, globalScale.z / transform.lossyScale.z);
        }


        void OnEnable()
        {
            if (!inited)
                Initialise();
            
            Camera.onPostRender += OnCameraPostRender;
            Camera.onPreRender += OnCameraPreRender;

            // Attached after the main camera's own rendering, at AfterEverything.
            CameraManager.Instance.cam.AddCommandBuffer(CameraEvent.AfterEverything, commandBuffer);

            transform.position = new Vector3(root.position.x, root.position.y, root.position.z) - dirLight.transform.forward * offset;
            transform.rotation = Quaternion.Euler(dirLight.transform.eulerAngles.x, dirLight.transform.eulerAngles.y, 0);

            // Sizes the receiver and fills the buffer at once, so the first frame has content
            // before any hook runs; the stored values seed change detection.
            SetupForNextFrame();
            SetupCommandBuffer();
            lastLightEuler = dirLight.transform.eulerAngles;
            lastParentEuler = root.parent.eulerAngles;
            lastParentPos = root.parent.position;

            reciverMesh.gameObject.SetActive(true);
        }

        void OnDisable()
        {
            Camera.onPostRender -= OnCameraPostRender;
            Camera.onPreRender -= OnCameraPreRender;

            CameraManager.Instance.cam.RemoveCommandBuffer(CameraEvent.AfterEverything, commandBuffer);

            reciverMesh.gameObject.SetActive(false);
        }

        void Update()
        {
            // Turns the receiver back on if something else hid it while this object is still
            // active.
            if (!reciverMesh.gameObject.activeSelf && gameObject.activeInHierarchy)
                reciverMesh.gameObject.SetActive(true);
        }

    }
}
