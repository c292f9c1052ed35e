// Stand-in for the Unity engine (UnityEngine): audio sources and particle systems (plain state holders; no sound, no particles).
using System;

namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        public bool loop;
        public float pitch = 1f;
        public float volume = 1f;

        public void Play() { }

        public void Stop() { }
    }

    public class ParticleSystem : Component
    {
        public bool loop = true;
        public bool playOnAwake = true;
        public float duration = 1f;
        public float startLifetime = 1f;
        [NonSerialized] bool emitting;
        [NonSerialized] float playStart = float.NegativeInfinity, stopTime = float.NegativeInfinity;

        public bool isPlaying { get { return emitting && (loop || Time.time < playStart + duration); } }

        public void Play()
        {
            if (isPlaying)
                return;
            emitting = true;
            playStart = Time.time;
        }

        public void Stop()
        {
            if (!isPlaying)
                return;
            emitting = false;
            stopTime = Time.time;
        }

        // Alive while emitting and until the last particle's lifetime has run out.
        public bool IsAlive()
        {
            if (isPlaying)
                return true;
            float emitEnd = emitting ? playStart + duration : stopTime;
            return Time.time < emitEnd + startLifetime;
        }

        void OnEnable()
        {
            if (playOnAwake)
                Play();
        }
    }
}
