using System;
using UnityEngine;

namespace Soccer
{
    public class MeshRendererDeactivator : MonoBehaviour
    {
        [Serializable]
        public class RendererSet
        {
            public MeshRenderer[] renderers;
        }

        public RendererSet[] sets;

        public void ActivateSet(int index)
        {
            SetEnabled(index, true);
        }

        public void DeactivateSet(int index)
        {
            SetEnabled(index, false);
        }

        void SetEnabled(int index, bool enabled)
        {
            if (sets == null || index < 0 || index >= sets.Length || sets[index].renderers == null)
                return;

            foreach (MeshRenderer meshRenderer in sets[index].renderers)
            {
                if (meshRenderer != null)
                    meshRenderer.enabled = enabled;
            }
        }
    }
}
