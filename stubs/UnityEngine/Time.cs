// Stand-in for the Unity engine (UnityEngine): the game clock, advanced by Engine.RunFrame.
namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static int frameCount { get; private set; }

        internal static void Advance(float dt)
        {
            deltaTime = dt;
            time += dt;
            frameCount++;
        }

        internal static void Clear()
        {
            time = 0f;
            deltaTime = 0f;
            frameCount = 0;
        }
    }
}
