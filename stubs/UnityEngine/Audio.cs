// Stand-in for the Unity engine (UnityEngine): audio sources, clips and particle systems (plain state holders; no sound, no particles).
using System;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length = 1f;
    }

    public class AudioSource : Behaviour
    {
        AudioClip clipRef;
        public bool loop;
        public bool playOnAwake = true;
        public float pitch = 1f;
        public float volume = 1f;
        [NonSerialized] bool playing;
        [NonSerialized] float playStart;

        public AudioClip clip { get { return clipRef; } set { clipRef = value; } }

        public bool isPlaying
        {
            get { return playing && (loop || Time.time < playStart + (clipRef != null ? clipRef.length : 0f)); }
        }

        public void Play()
        {
            playing = true;
            playStart = Time.time;
        }

        public void Stop() { playing = false; }

        void OnEnable()
        {
            if (playOnAwake && clipRef != null)
                Play();
        }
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
