/*
 * Keeps the Animator on this object following a master Animator each LateUpdate by copying its
 * enabled state and speed. For each configured layer pair, the slave layer plays the master's
 * current state at the same normalized time when that state is listed for mirroring; otherwise it
 * plays a default state. A per-slave-layer record of the last master state hash, and of whether
 * the default was played for it, stops the same state from restarting every frame. Awake must run
 * before LateUpdate so the slave animator and the record exist.
 */
using System.Collections.Generic;
using DALTETEC.Core;
using UnityEngine;

[RequireComponent (typeof(Animator))]
public class DynamicAnimatorSyncher : MonoBehaviour
{
    [SerializeField] public Animator masterAnimator;

    /// <summary>
    /// Entries are applied in list order every frame. Entries that target the same slave layer
    /// share one record, and the later entry runs last.
    /// </summary>
    [SerializeField] public List<LayerToLayer> masterToSlaveLayers;

    [System.Serializable]
    public class LayerToLayer {
        public int masterLayer;
        public int slaveLayer;
        public bool slaveDefaultAnimationSpecified;
        public int slaveDefaultAnimation;
        /// <summary>
        /// Short name hashes of master states, compared against AnimatorStateInfo.shortNameHash.
        /// </summary>
        public List<int> animationsToMirror;
    }

    private Animator slaveAnimator;
    /// <summary>
    /// Keyed by slave layer index. First is the master shortNameHash last handled; Second is true
    /// when the slave default was played for it instead of a mirrored state.
    /// </summary>
    private Dictionary<int, Tuple<int, bool>> currentAnimHashByLayer;

    void Awake ()
    {
        slaveAnimator = GetComponent<Animator>();
        currentAnimHashByLayer = new Dictionary<int, Tuple<int, bool>>();
    }

    void LateUpdate ()
    {

        if (masterAnimator == null) {
            return;
        }
        // The slave's enabled state follows the master's. With the master disabled, the slave is
        // turned off and no layers are mirrored this frame.
        if (!masterAnimator.enabled && slaveAnimator.enabled)
        {
            slaveAnimator.enabled = false;
        }
        else if (masterAnimator.enabled && !slaveAnimator.enabled)
        {
            slaveAnimator.enabled = true;
        }
        if(slaveAnimator.enabled == false)
            return;

        for(int i = 0; i < masterToSlaveLayers.Count; i++)
            MirrorAnimationBasedOnLayer(masterToSlaveLayers[i]);

        slaveAnimator.speed = masterAnimator.speed;
    }

    void MirrorAnimationBasedOnLayer(LayerToLayer layerToLayer)
    {

        var masterStateInfo = masterAnimator.GetCurrentAnimatorStateInfo(layerToLayer.masterLayer);
        var slaveStateInfo = slaveAnimator.GetCurrentAnimatorStateInfo(layerToLayer.slaveLayer);

        if (currentAnimHashByLayer.ContainsKey(layerToLayer.slaveLayer))
        {
            // Same master state as last handled. A mirrored state is re-synced only when the
            // normalized times differ: for example, a master at 0.50 and a slave at 0.48 triggers
            // Play at 0.50. A layer playing its default is left alone. In every case the method
            // stops here.
            if (currentAnimHashByLayer[layerToLayer.slaveLayer].First == masterStateInfo.shortNameHash)
            {
                if(currentAnimHashByLayer[layerToLayer.slaveLayer].Second == false &&
                   masterStateInfo.normalizedTime != slaveStateInfo.normalizedTime)
                {
                    slaveAnimator.Play(masterStateInfo.shortNameHash, layerToLayer.slaveLayer, masterStateInfo.normalizedTime);
                    // Update(0f) applies the new state right away without advancing time, so the
                    // slave pose matches the master within this frame.
                    slaveAnimator.Update(0f);
                    currentAnimHashByLayer[layerToLayer.slaveLayer] = new Tuple<int, bool>(masterStateInfo.shortNameHash, false);
                }
                return;
            }
        }

        if (layerToLayer.animationsToMirror.Contains(masterStateInfo.shortNameHash))
        {
            slaveAnimator.Play(masterStateInfo.shortNameHash, layerToLayer.slaveLayer, masterStateInfo.normalizedTime);
            slaveAnimator.Update(0f);
            currentAnimHashByLayer[layerToLayer.slaveLayer] = new Tuple<int, bool>(masterStateInfo.shortNameHash, false);
        }
        else if(layerToLayer.slaveDefaultAnimationSpecified)
        {
            if(currentAnimHashByLayer.ContainsKey(layerToLayer.slaveLayer))
            {
                if(currentAnimHashByLayer[layerToLayer.slaveLayer].Second == true)
                {
                    return;
                }
            }

            // The default starts from normalized time 0, not from the master's time.
            slaveAnimator.Play(layerToLayer.slaveDefaultAnimation, layerToLayer.slaveLayer, 0);
            slaveAnimator.Update(0f);
            currentAnimHashByLayer[layerToLayer.slaveLayer] = new Tuple<int, bool>(masterStateInfo.shortNameHash, true);
        }
    }

    /// <summary>
    /// Summarizes each layer mapping, e.g. "Mirrored Layers: 0 -&gt; 1 (3 clips)".
    /// </summary>
    public override string ToString ()
    {
        if (masterToSlaveLayers == null)
            return "Not initialized";
        string str = "Mirrored Layers: ";
        for (int i = 0; i < masterToSlaveLayers.Count; i++)
        {
            if (i > 0)
            {
                str += ", ";
            }
            str += masterToSlaveLayers[i].masterLayer + " -> " + masterToSlaveLayers[i].slaveLayer + " (" + masterToSlaveLayers[i].animationsToMirror.Count + " clips)";
        }

        return str;
    }
}
