// Stand-in for the Unity engine: Animator and Animation, which keep their parameters and the state last played and animate nothing;
// a state's or clip's time runs on the frame loop (its clip's length, else one second), so that its end and its events come.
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

    public enum WrapMode { Default, ClampForever }

    public sealed class AnimationClip : Object
    {
        readonly List<AnimationEvent> eventList = new List<AnimationEvent>();
        public float length { get; set; }
        public WrapMode wrapMode { get; set; } // ClampForever: the clip stays playing on its last frame
        public AnimationEvent[] events { get { return eventList.ToArray(); } set { eventList.Clear(); eventList.AddRange(value); } }
        public void AddEvent(AnimationEvent evt) { eventList.Add(evt); }

        // The events passed from one time to the next reach the animated GameObject.
        internal void Fire(GameObject target, float from, float to)
        {
            foreach (var e in eventList.ToArray())
                if (e.time >= from && e.time < to) target.SendMessage(e.functionName, SendMessageOptions.DontRequireReceiver);
        }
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
                float from = s.time;
                s.time += Time.deltaTime * s.speed;
                if (s.clip != null) s.clip.Fire(gameObject, from, s.time);
                if (s.time < s.length) continue;
                if (s.clip != null && s.clip.wrapMode == WrapMode.ClampForever) s.time = s.length;
                else s.enabled = false;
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
        // The controller asset's transitions: from a state (short name; null: any state) to another when the bool parameter
        // holds the value, or a trigger is set (value true); with no parameter, at the end of the state.
        public (string from, string to, string parameter, bool value)[] transitions { get; set; } = new (string, string, string, bool)[0];
    }

    public sealed class Animator : Behaviour
    {
        sealed class State { public int name, path; public float time; }

        readonly Dictionary<int, object> parameters = new Dictionary<int, object>();
        readonly HashSet<int> triggers = new HashSet<int>();
        readonly Dictionary<int, State> layers = new Dictionary<int, State> { { 0, new State() } };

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
        public void SetTrigger(int id) { parameters[id] = true; triggers.Add(id); }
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
            Enter(Math.Max(layer, 0), StringToHash(shortName), StringToHash(path), normalizedTime);
        }
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = 0f) { Enter(Math.Max(layer, 0), stateNameHash, stateNameHash, normalizedTime); }
        public void CrossFade(string stateName, float transitionDuration) { Play(stateName); }
        public void CrossFade(int stateHashName, float transitionDuration) { Play(stateHashName); }
        public void CrossFade(string stateName, float transitionDuration, int layer) { Play(stateName, layer); }
        public void CrossFade(string stateName, float transitionDuration, int layer, float normalizedTime) { Play(stateName, layer, normalizedTime); }
        public void StopPlayback() { }

        void Enter(int layer, int name, int path, float normalizedTime)
        {
            layers[layer] = new State { name = name, path = path, time = normalizedTime * Length(name) };
        }
        AnimationClip Clip(int name)
        {
            if (runtimeAnimatorController == null) return null;
            return Array.Find(runtimeAnimatorController.animationClips, c => c != null && StringToHash(c.name) == name);
        }
        float Length(int name) { var clip = Clip(name); return clip != null && clip.length > 0f ? clip.length : 1f; }

        // The frame loop runs the states: their time, their clips' events, then the controller's transitions.
        void LateUpdate() { Update(Time.deltaTime); }
        public void Update(float deltaTime)
        {
            foreach (var layer in new List<int>(layers.Keys))
            {
                State s = layers[layer];
                float from = s.time;
                s.time += deltaTime * speed;
                Clip(s.name)?.Fire(gameObject, from, s.time);
                if (runtimeAnimatorController == null) continue;
                foreach (var (fromState, to, parameter, value) in runtimeAnimatorController.transitions)
                {
                    int target = StringToHash(to);
                    if (fromState == null ? s.name == target : StringToHash(fromState) != s.name) continue;
                    if (parameter == null ? s.time < Length(s.name) : Get<bool>(StringToHash(parameter)) != value) continue;
                    if (parameter != null && triggers.Remove(StringToHash(parameter))) parameters.Remove(StringToHash(parameter));
                    Enter(layer, target, StringToHash("Base Layer." + to), 0f);
                    break;
                }
            }
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            layers.TryGetValue(layerIndex, out var s);
            if (s == null) return new AnimatorStateInfo { stateLength = 1f };
            float length = Length(s.name);
            return new AnimatorStateInfo { nameHash = s.name, pathHash = s.path, normalized = s.time / length, stateLength = length };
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
