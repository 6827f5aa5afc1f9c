/*
 * Holds the editor-facing settings for authoring KeeperAnim assets: collider bones with default
 * sizes and offsets, the animations being edited, the current frame and the window layout. At play
 * time its only action is to invert its own rotation in Start.
 */
using UnityEngine;

namespace Soccer.Goalkeeper
{
    /// <summary>
    /// This class is used to create anims for the Goalkeeper
    /// </summary>
    public class KeeperAnimCreator : MonoBehaviour
    {
        [System.Serializable]
        public class ColliderData
        {
            public Transform transform;
            public float defaultScale = 0.1f;
            public Vector2 defaultOffset = Vector2.zero;
        }

        [HideInInspector] public int prevAnimation;
        [HideInInspector] public int currentAnimFrame;

        public Vector3 initialPos;

        public ColliderData[] collidersData;

        public KeeperAnim[] anims;

        [HideInInspector]public Rect windowRect;
        public int windowWidth = 250, windowHeight = 350;

        public bool speedFill;

        void Start()
        {
            // A rotation about a single axis reverses its angle, so a yaw of 30 degrees becomes
            // -30.
            transform.rotation = Quaternion.Inverse(transform.rotation);
        }
        void Update()
        {
        }
    }
}
