// Stand-in for the Unity engine's legacy animation (not the real engine): Animation, AnimationState, AnimationClip,
// AnimationEvent. Clips carry no curves, only a length and events; a playing clip sends its events as it passes them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class AnimationEvent
    {
        public float time { get; set; }
        public string functionName { get; set; }
        public int intParameter { get; set; }
        public float floatParameter { get; set; }
        public string stringParameter { get; set; }
    }

    public sealed class AnimationClip : Object
    {
        internal readonly List<AnimationEvent> eventList = new List<AnimationEvent>();
        public float length { get; set; } = 1;
        public AnimationEvent[] events => eventList.ToArray();

        // kept in time order
        public void AddEvent(AnimationEvent e) => eventList.Insert(eventList.FindLastIndex(x => x.time <= e.time) + 1, e);
    }

    public sealed class AnimationState
    {
        internal bool playing, fresh;
        internal int generation;
        public string name { get; internal set; }
        public AnimationClip clip { get; internal set; }
        public float length => clip.length;
        public float time { get; set; }
        public float speed { get; set; } = 1;
    }

    public sealed class Animation : Behaviour
    {
        List<AnimationState> states = new List<AnimationState>();
        AnimationClip defaultClip, blankClip;

        // A clip the scene did not give is a blank one-second clip, made the first time it is named.
        public AnimationClip clip { get => defaultClip ?? (blankClip ??= new AnimationClip { name = "Default" }); set => defaultClip = value; }
        public AnimationState this[string name] => State(name);

        AnimationState State(string name)
        {
            var s = states.Find(x => x.name == name);
            if (s == null) states.Add(s = new AnimationState { name = name, clip = new AnimationClip { name = name } });
            return s;
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            var s = states.Find(x => x.name == newName);
            if (s != null) s.clip = clip;
            else states.Add(new AnimationState { name = newName, clip = clip });
        }

        public AnimationClip GetClip(string name) => State(name).clip;
        public bool isPlaying => states.Any(s => s.playing);
        public bool IsPlaying(string name) => states.Any(s => s.name == name && s.playing);

        public bool Play()
        {
            var c = clip;
            if (!states.Any(s => s.clip == c)) AddClip(c, c.name);
            return Play(states.Find(s => s.clip == c));
        }

        public bool Play(string name) => Play(State(name));

        // Play and CrossFade stop the other clips; Blend does not. A clip already playing goes on from where it is.
        bool Play(AnimationState state)
        {
            foreach (var s in states) if (s != state) Stop(s);
            Begin(state);
            return true;
        }

        public void CrossFade(string name, float fadeLength = 0.3f) => Play(name);
        public void Blend(string name, float targetWeight = 1, float fadeLength = 0.3f) => Begin(State(name));

        // Play Automatically: an object made active again plays the default clip it was given from its start.
        internal void Activated()
        {
            if (!enabled || defaultClip == null) return;
            Stop();
            Play();
        }

        public void Stop()
        {
            foreach (var s in states) Stop(s);
        }

        public void Rewind()
        {
            foreach (var s in states) s.time = 0;
        }

        // A negative speed plays from the end backwards.
        static void Begin(AnimationState s)
        {
            if (s.playing) return;
            s.playing = s.fresh = true;
            s.generation++;
            s.time = s.speed < 0 ? s.length : 0;
        }

        static void Stop(AnimationState s)
        {
            if (s.playing) s.generation++;
            s.playing = false;
            s.time = 0;
        }

        internal override void Cloned() => states = states.Select(s => new AnimationState { name = s.name, clip = s.clip, speed = s.speed }).ToList();

        // Moves each playing clip by dt * speed, sends the events it passes, and stops it at its end (or at 0 backwards).
        internal void Advance(float dt)
        {
            foreach (var s in states.ToArray())
            {
                if (!s.playing) continue;
                int generation = s.generation;
                bool forward = s.speed >= 0, fresh = s.fresh;
                float prev = s.time, next = prev + dt * s.speed;
                bool end = forward ? next >= s.length : next <= 0;
                if (end) next = forward ? s.length : 0;
                s.fresh = false;
                s.time = next;
                var events = forward ? s.clip.eventList.ToArray() : s.clip.eventList.AsEnumerable().Reverse().ToArray();
                foreach (var e in events)
                {
                    bool passed = forward ? (e.time > prev || fresh && e.time >= prev) && e.time <= next
                                          : (e.time < prev || fresh && e.time <= prev) && e.time >= next;
                    if (!passed) continue;
                    Fire(e);
                    if (s.generation != generation || destroyed) break;
                }
                if (end && s.generation == generation) Stop(s);
            }
        }

        // The receiving method gets the parameter whose type fits it; a parameterless one gets none.
        void Fire(AnimationEvent e)
        {
            if (!Host.Send(gameObject, e.functionName, true, p => EventArg(e, p.ParameterType)))
                Debug.LogError("AnimationEvent '" + e.functionName + "' has no receiver on " + name);
        }

        static object EventArg(AnimationEvent e, Type t) =>
            t == typeof(string) ? e.stringParameter
            : t == typeof(AnimationEvent) ? e
            : Host.ConvertArg(t == typeof(float) || t == typeof(double) ? e.floatParameter : (object)e.intParameter, t);
    }
}
