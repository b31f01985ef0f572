// Plain stand-in for the Unity engine (not Unity's code): Animator parameters and host-attached animation events.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
        internal RuntimeAnimatorController() { }
    }

    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController;
        public float speed = 1f;

        // Parameters start afresh in a copy, as Unity's do.
        [NonSerialized] Dictionary<string, int> ints = new Dictionary<string, int>();
        [NonSerialized] Dictionary<string, float> floats = new Dictionary<string, float>();

        // What the host attached with AddEvent; copied along with the object.
        List<AnimationEventSpec> events = new List<AnimationEventSpec>();

        // The last state started with Play (host-readable).
        public string lastPlayedState;

        public void SetInteger(string name, int value)
        {
            int old;
            bool had = ints.TryGetValue(name, out old);
            ints[name] = value;
            if (had && old == value) return;
            if (!had && value == 0) return;
            Cancel(name);
            Fire(name + "=" + value, name);
        }

        public void SetFloat(string name, float value) { floats[name] = value; }
        public float GetFloat(string name) { float v; return floats.TryGetValue(name, out v) ? v : 0f; }

        public void SetTrigger(string name)
        {
            Fire(name, null);
        }

        public void Play(string stateName) { Play(stateName, -1, 0f); }
        public void Play(string stateName, int layer) { Play(stateName, layer, 0f); }
        public void Play(string stateName, int layer, float normalizedTime)
        {
            lastPlayedState = stateName;
            Fire(stateName, null);
        }

        // Host: when the trigger is set, or the state is played, or a parameter takes a value (key "name=value",
        // e.g. "AnimationState=2" or "Dead=True"), the method is sent to this object after the delay (scaled time),
        // as a clip's animation event would be.
        public void AddEvent(string triggerOrState, string method, float delay)
        {
            events.Add(new AnimationEventSpec { key = triggerOrState, method = method, delay = delay });
        }

        void Fire(string key, string parameter)
        {
            foreach (AnimationEventSpec e in events)
                if (e.key == key)
                    pending.Add(new PendingEvent { animator = this, method = e.method, due = Time.time + e.delay, parameter = parameter });
        }

        // A parameter changed value: events scheduled by its old value are dropped (the state was left).
        void Cancel(string parameter)
        {
            pending.RemoveAll(p => p.animator == (object)this && p.parameter == parameter);
        }

        sealed class AnimationEventSpec
        {
            public string key;
            public string method;
            public float delay;
        }

        sealed class PendingEvent
        {
            public Animator animator;
            public string method;
            public float due;
            public string parameter;
        }

        static List<PendingEvent> pending = new List<PendingEvent>();

        // Engine, once a frame: sends the events that are due; destroyed or inactive animators drop theirs.
        internal static void StepEvents()
        {
            if (pending.Count == 0) return;
            var due = pending.FindAll(p => p.due <= Time.time);
            pending.RemoveAll(p => p.due <= Time.time);
            foreach (PendingEvent p in due)
            {
                Animator a = p.animator;
                if (a == null || a.gameObject == null || !a.isActiveAndEnabled) continue;
                a.gameObject.SendMessage(p.method, null, SendMessageOptions.DontRequireReceiver);
            }
        }

        // Engine: drops all scheduled events (for a fresh start).
        internal static void ResetState() { pending = new List<PendingEvent>(); }
    }
}
