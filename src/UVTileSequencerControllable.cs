using System;
using UnityEngine;

public class UVTileSequencerControllable : MonoBehaviour
{
    public enum FillBehaviour
    {
        GoToNextAndLoop,
        GoToPreviousAndLoop,
        ForthAndBack
    }

    [Serializable]
    public class Sequence
    {
        public string name;
        public int firstTile;
        public int tileCount = 1;
    }

    public int columns = 1;
    public int rows = 1;
    public float framesPerSecond = 12f;
    public Sequence[] sequences;

    Renderer tileRenderer;
    int sequenceIndex;
    FillBehaviour fillBehaviour;
    float frame;
    int direction = 1;
    bool playing;

    void Awake()
    {
        tileRenderer = GetComponent<Renderer>();
    }

    public void Play(int index, FillBehaviour fill, bool immediate)
    {
        if (sequences == null || sequences.Length == 0)
            return;

        sequenceIndex = Mathf.Clamp(index, 0, sequences.Length - 1);
        fillBehaviour = fill;
        direction = fill == FillBehaviour.GoToPreviousAndLoop ? -1 : 1;
        if (immediate)
        {
            frame = direction > 0 ? sequences[sequenceIndex].tileCount - 1 : 0;
            ApplyTile();
        }
        playing = true;
    }

    public void Play(string animationName, FillBehaviour fill)
    {
        if (sequences == null)
            return;

        int index = Array.FindIndex(sequences, s => s.name == animationName);
        if (index != -1)
            Play(index, fill, false);
    }

    public void Play()
    {
        playing = true;
    }

    public void Pause()
    {
        playing = false;
    }

    void Update()
    {
        if (!playing || sequences == null || sequences.Length == 0)
            return;

        Sequence sequence = sequences[sequenceIndex];
        frame += direction * framesPerSecond * Time.deltaTime;
        if (frame >= sequence.tileCount - 1)
        {
            frame = sequence.tileCount - 1;
            if (fillBehaviour == FillBehaviour.ForthAndBack)
                direction = -1;
        }
        else if (frame <= 0f)
        {
            frame = 0f;
            if (fillBehaviour == FillBehaviour.ForthAndBack && direction < 0)
                playing = false;
        }
        ApplyTile();
    }

    void ApplyTile()
    {
        if (tileRenderer == null)
            return;

        Sequence sequence = sequences[sequenceIndex];
        int tile = sequence.firstTile + Mathf.Clamp((int)frame, 0, sequence.tileCount - 1);
        Vector2 size = new Vector2(1f / columns, 1f / rows);
        tileRenderer.material.SetTextureScale("_MainTex", size);
        tileRenderer.material.SetTextureOffset("_MainTex", new Vector2((tile % columns) * size.x, 1f - size.y - (tile / columns) * size.y));
    }
}
