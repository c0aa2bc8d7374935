// Stand-in for UnityEngine's Animator, AnimatorStateInfo, AnimationClip and RuntimeAnimatorController:
// the animator keeps its current state and how far it has played, starting it over whenever its object
// turns active (as the engine does); nothing is animated. A layout marks a clip that keys its object's
// active flag off at its end (a balloon that shows, then hides) with Animator(hideAtEnd=true).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public float length { get; internal set; } = 1f;
    }

    public class RuntimeAnimatorController : Object
    {
        internal RuntimeAnimatorController() { }

        public AnimationClip[] animationClips { get; internal set; } = new AnimationClip[0];
    }

    public struct AnimatorStateInfo
    {
        internal string name;

        public float normalizedTime { get; internal set; }
        public float length { get; internal set; }

        public bool IsName(string name) => this.name == name;
    }

    public class Animator : Behaviour
    {
        // A placeholder animator stands for one that came with its controller.
        RuntimeAnimatorController controller = (RuntimeAnimatorController)BlankAssets.CreateBlankAsset(typeof(RuntimeAnimatorController), "AnimatorController");
        string state = "";
        float speedValue = 1f;
        // normalized time of the state = startNormalized + (Time.time - startTime) * speed / length
        float startNormalized, startTime;
        internal bool hideAtEnd;
        bool wasActive;
        static readonly List<Animator> hiding = new List<Animator>();

        public RuntimeAnimatorController runtimeAnimatorController { get => controller; set => controller = value; }

        public float speed
        {
            get => speedValue;
            set { Rebase(CurrentNormalizedTime()); speedValue = value; }
        }

        public void Play(string stateName) => Play(stateName, -1, float.NegativeInfinity);
        public void Play(string stateName, int layer) => Play(stateName, layer, float.NegativeInfinity);

        // Without a normalized time, a new state starts from the beginning and the current one goes on.
        public void Play(string stateName, int layer, float normalizedTime)
        {
            if (float.IsNegativeInfinity(normalizedTime))
                normalizedTime = stateName == state ? CurrentNormalizedTime() : 0f;
            state = stateName;
            Rebase(normalizedTime);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) =>
            new AnimatorStateInfo { name = state, normalizedTime = CurrentNormalizedTime(), length = StateLength() };

        // From the object's activation changes.
        internal void Sync()
        {
            bool active = isActiveAndEnabled;
            if (active && !wasActive) Rebase(0f);
            wasActive = active;
            if (hideAtEnd && !hiding.Contains(this)) hiding.Add(this);
        }

        // Each frame: a clip that hides its object does so once it has played through.
        internal static void Tick()
        {
            hiding.RemoveAll(a => a.destroyed);
            foreach (Animator a in hiding.ToArray())
                if (a.isActiveAndEnabled && a.CurrentNormalizedTime() >= 1f) a.gameObject.SetActive(false);
        }

        void Rebase(float normalizedTime)
        {
            startNormalized = normalizedTime;
            startTime = Time.time;
        }

        float CurrentNormalizedTime() => startNormalized + (Time.time - startTime) * speedValue / StateLength();

        float StateLength()
        {
            AnimationClip[] clips = controller != null ? controller.animationClips : null;
            if (clips == null || clips.Length == 0) return 1f;
            AnimationClip clip = Array.Find(clips, c => c != null && c.name == state) ?? clips[0];
            return clip != null && clip.length > 0f ? clip.length : 1f;
        }
    }
}
