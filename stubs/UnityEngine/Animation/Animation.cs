// Stand-in for UnityEngine's Animator, AnimatorStateInfo, Animation, AnimationCurve and Keyframe.
// No controller or clip is loaded, so nothing moves: an Animator keeps its parameters, and its
// current state is the one Play or CrossFade named.
// AnimationCurve interpolates its keys for real. A clip's animation event is the host's to give
// (Engine.AnimationEvent): the trigger that starts the clip sends it on the next frame.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        internal Dictionary<string, string> clipEvents = new Dictionary<string, string>();
        string state = "";
        public float speed = 1f;

        public void SetBool(string name, bool value) { parameters[name] = value; }
        public bool GetBool(string name) { return parameters.TryGetValue(name, out object v) && v is bool b && b; }
        /// <summary>A trigger stays set: no transition consumes it.</summary>
        public void SetTrigger(string name)
        {
            parameters[name] = true;
            if (clipEvents.TryGetValue(name, out string function))
                Later.Do(() => { if (this) gameObject.SendMessage(function); });
        }
        public void SetInteger(string name, int value) { parameters[name] = value; }

        public void Play(string stateName) { CrossFade(stateName, 0f); }

        public void CrossFade(string stateName, float transitionDuration) { state = stateName; }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo { name = state }; }

        /// <summary>Back to the defaults: no parameter set, no state.</summary>
        public void Rebind()
        {
            parameters.Clear();
            state = "";
        }
    }

    public struct AnimatorStateInfo
    {
        internal string name;

        /// <summary>The state's name, alone or after its layer ("Base Layer.Idle").</summary>
        public bool IsName(string name) { return this.name != "" && (name == this.name || name.EndsWith("." + this.name)); }
    }

    /// <summary>The legacy animation component: Play starts its default clip.</summary>
    public class Animation : Behaviour
    {
        bool playing;

        public bool isPlaying { get { return playing; } }

        public bool Play() { return playing = true; }
    }

    [Serializable]
    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;
    }

    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys = new Keyframe[0];

        /// <summary>Cubic Hermite between the keys around time, with their tangents; clamped outside them.</summary>
        public float Evaluate(float time)
        {
            if (keys.Length == 0) return 0f;
            if (time <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
            {
                Keyframe a = keys[i - 1], b = keys[i];
                if (time > b.time) continue;
                float dt = b.time - a.time;
                if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
                float t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
                return (2f * t3 - 3f * t2 + 1f) * a.value + (t3 - 2f * t2 + t) * dt * a.outTangent
                    + (-2f * t3 + 3f * t2) * b.value + (t3 - t2) * dt * b.inTangent;
            }
            return keys[keys.Length - 1].value;
        }
    }
}
