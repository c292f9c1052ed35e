// Stand-in for the LWF animation player (LWFSprite): named clips on a timer; a PlayOnce clip lasts clipLength seconds, then ends and the next queued clip starts.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum LWFAnimationClipType { Loop, PlayOnce }

public class LWFSprite : MonoBehaviour
{
    // How long one pass of any clip lasts.
    public static float clipLength = 0.5f;
    public float clipSeconds;
    static readonly List<LWFSprite> playing = new List<LWFSprite>();

    class Clip
    {
        public LWFAnimationClipType type;
        public Action onStart, onEnd;
    }

    [NonSerialized] Clip current;
    [NonSerialized] float elapsed;
    [NonSerialized] readonly Queue<Clip> queue = new Queue<Clip>();

    // Stops what is playing (its end callback is not called), drops the queue and starts this clip.
    public void PlayAnimation(string animationName, LWFAnimationClipType clipType, int startFrame, Action onStart, Action onEnd)
    {
        queue.Clear();
        Begin(new Clip { type = clipType, onStart = onStart, onEnd = onEnd });
    }

    // Plays the clip after those already playing or queued (at once when nothing plays). A Loop clip gives
    // way to a queued clip at the end of its current pass.
    public void QueueAnimation(string animationName, LWFAnimationClipType clipType, int startFrame, Action onStart, Action onEnd)
    {
        var clip = new Clip { type = clipType, onStart = onStart, onEnd = onEnd };
        if (current == null && queue.Count == 0)
            Begin(clip);
        else
            queue.Enqueue(clip);
    }

    void Begin(Clip clip)
    {
        current = clip;
        elapsed = 0f;
        if (!playing.Contains(this))
            playing.Add(this);
        if (clip.onStart != null)
            clip.onStart();
    }

    void Advance(float dt)
    {
        if (current == null)
            return;
        float clipLength = clipSeconds > 0 ? clipSeconds : LWFSprite.clipLength;
        elapsed += dt;
        while (current != null && elapsed >= clipLength)
        {
            if (current.type == LWFAnimationClipType.Loop && queue.Count == 0)
            {
                elapsed -= clipLength;
                continue;
            }
            Clip ended = current;
            elapsed -= clipLength;
            current = null;
            if (ended.onEnd != null)
                ended.onEnd();
            if (current == null && queue.Count > 0)
            {
                float left = elapsed;
                Begin(queue.Dequeue());
                elapsed = left;
            }
        }
    }

    internal static void UpdateAll(float dt)
    {
        foreach (LWFSprite s in playing.ToArray())
            if (s != null && s.isActiveAndEnabled)
                try
                {
                    s.Advance(dt);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
        playing.RemoveAll(s => s == null || s.current == null);
    }

    internal static void Clear() { playing.Clear(); }
}

// An LWF sprite whose clips are named by the members of the enum T.
public class LWFSprite<T> : LWFSprite where T : struct, Enum
{
    public void PlayAnimation(T animation, LWFAnimationClipType clipType, int startFrame, Action onStart, Action onEnd)
    {
        PlayAnimation(animation.ToString(), clipType, startFrame, onStart, onEnd);
    }

    public void QueueAnimation(T animation, LWFAnimationClipType clipType, int startFrame, Action onStart, Action onEnd)
    {
        QueueAnimation(animation.ToString(), clipType, startFrame, onStart, onEnd);
    }
}
