// Stand-in for the Unity engine: Animator and Animation, which keep their parameters and the state last played and animate nothing.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AvatarIKGoal { LeftFoot = 0, RightFoot = 1, LeftHand = 2, RightHand = 3 }
    public enum HumanBodyBones { Hips = 0, LeftUpperLeg = 1, RightUpperLeg = 2, LeftFoot = 5, RightFoot = 6, Head = 10, LeftHand = 17, RightHand = 18 }

    public sealed class AnimationEvent
    {
        public string functionName { get; set; }
        public float time { get; set; }
    }

    public sealed class AnimationClip : Object
    {
        readonly List<AnimationEvent> eventList = new List<AnimationEvent>();
        public float length { get; set; }
        public AnimationEvent[] events { get { return eventList.ToArray(); } set { eventList.Clear(); eventList.AddRange(value); } }
        public void AddEvent(AnimationEvent evt) { eventList.Add(evt); }
    }

    public sealed class AnimationState
    {
        internal AnimationState(string name, AnimationClip clip) { this.name = name; this.clip = clip; }
        public string name { get; set; }
        public AnimationClip clip { get; }
        public float time { get; set; }
        public float normalizedTime { get { return length > 0f ? time / length : 0f; } set { time = value * length; } }
        public float speed { get; set; } = 1f;
        public float length { get { return clip != null ? clip.length : 0f; } }
        public bool enabled { get; set; }
    }

    public sealed class Animation : Behaviour, IEnumerable
    {
        readonly List<AnimationState> states = new List<AnimationState>();
        public AnimationClip clip { get; set; }
        public bool isPlaying { get { foreach (var s in states) if (s.enabled) return true; return false; } }

        public AnimationState this[string name] { get { return states.Find(s => s.name == name); } }
        public IEnumerator GetEnumerator() { return states.ToArray().GetEnumerator(); }
        public void AddClip(AnimationClip clip, string newName)
        {
            RemoveClip(newName);
            states.Add(new AnimationState(newName, clip));
        }
        void RemoveClip(string clipName) { states.RemoveAll(s => s.name == clipName); }

        AnimationState Find(string name)
        {
            var s = this[name];
            if (s == null && clip != null && clip.name == name) { s = new AnimationState(name, clip); states.Add(s); }
            return s;
        }
        public bool Play() { return clip != null && Play(clip.name); }
        public bool Play(string animation)
        {
            var s = Find(animation);
            if (s == null) return false;
            foreach (var o in states) if (o != s) o.enabled = false;
            s.enabled = true;
            s.time = 0f;
            return true;
        }
        public void CrossFade(string animation) { Play(animation); }
        public void CrossFade(string animation, float fadeLength) { Play(animation); }
        public void Stop() { foreach (var s in states) { s.enabled = false; s.time = 0f; } }
        public void Stop(string name) { var s = this[name]; if (s != null) { s.enabled = false; s.time = 0f; } }
        public bool IsPlaying(string name) { var s = this[name]; return s != null && s.enabled; }
        public void Sample() { }
        public void Rewind() { foreach (var s in states) s.time = 0f; }
        public void Rewind(string name) { var s = this[name]; if (s != null) s.time = 0f; }

        void Update()
        {
            foreach (var s in states)
            {
                if (!s.enabled) continue;
                s.time += Time.deltaTime * s.speed;
                if (s.time >= s.length) s.enabled = false;
            }
        }
    }

    public struct AnimatorStateInfo
    {
        internal int nameHash, pathHash;
        internal float normalized, stateLength;
        public bool IsName(string name) { int h = Animator.StringToHash(name); return h == nameHash || h == pathHash; }
        public bool IsTag(string tag) { return false; }
        public int shortNameHash { get { return nameHash; } }
        public int fullPathHash { get { return pathHash; } }
        public float normalizedTime { get { return normalized; } }
        public float length { get { return stateLength; } }
        public float speed { get { return 1f; } }
        public bool loop { get { return false; } }
    }

    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
    }

    public sealed class Animator : Behaviour
    {
        readonly Dictionary<int, object> parameters = new Dictionary<int, object>();
        readonly Dictionary<int, (int name, int path, float start)> layers = new Dictionary<int, (int, int, float)>();

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1f;
        public bool applyRootMotion { get; set; }
        public bool isInitialized { get { return gameObject.activeInHierarchy; } }

        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320u & (uint)-(int)(crc & 1));
            }
            return (int)~crc;
        }

        T Get<T>(int id) { return parameters.TryGetValue(id, out var v) && v is T t ? t : default(T); }
        public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
        public void SetTrigger(int id) { parameters[id] = true; }
        public void SetBool(string name, bool value) { parameters[StringToHash(name)] = value; }
        public void SetBool(int id, bool value) { parameters[id] = value; }
        public bool GetBool(string name) { return Get<bool>(StringToHash(name)); }
        public bool GetBool(int id) { return Get<bool>(id); }
        public void SetFloat(string name, float value) { parameters[StringToHash(name)] = value; }

        public void Play(string stateName) { Play(stateName, -1, 0f); }
        public void Play(string stateName, int layer) { Play(stateName, layer, 0f); }
        public void Play(string stateName, int layer, float normalizedTime)
        {
            string shortName = stateName.Substring(stateName.LastIndexOf('.') + 1);
            string path = stateName.Contains(".") ? stateName : "Base Layer." + stateName;
            layers[Math.Max(layer, 0)] = (StringToHash(shortName), StringToHash(path), Time.time - normalizedTime);
        }
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = 0f) { layers[Math.Max(layer, 0)] = (stateNameHash, stateNameHash, Time.time - normalizedTime); }
        public void CrossFade(string stateName, float transitionDuration) { Play(stateName); }
        public void CrossFade(int stateHashName, float transitionDuration) { Play(stateHashName); }
        public void CrossFade(string stateName, float transitionDuration, int layer) { Play(stateName, layer); }
        public void CrossFade(string stateName, float transitionDuration, int layer, float normalizedTime) { Play(stateName, layer, normalizedTime); }
        public void StopPlayback() { }
        public void Update(float deltaTime) { }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            layers.TryGetValue(layerIndex, out var s);
            return new AnimatorStateInfo { nameHash = s.name, pathHash = s.path, normalized = Time.time - s.start, stateLength = 1f };
        }
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(); }

        public void SetIKPositionWeight(AvatarIKGoal goal, float value) { }
        public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition) { }
        public void SetIKRotationWeight(AvatarIKGoal goal, float value) { }
        public void SetLookAtWeight(float weight) { }
        public void SetLookAtPosition(Vector3 lookAtPosition) { }
        public Transform GetBoneTransform(HumanBodyBones humanBoneId) { return null; }
    }
}
