// Stand-in for the Unity player loop: the host's handle on the engine stand-in, written from DemigodPanel's
// callers; renders nothing. Everything here is host-facing.
using System;
using System.Linq;

namespace UnityEngine
{
    // host: what example/ and tests call to play the engine's part.
    public static class StandIn
    {
        // host: raised in each frame after the clocks advance and before Update / after LateUpdate and layout.
        public static event Action BeforeFrame;
        public static event Action AfterFrame;

        // host: an exception a message or coroutine threw (Unity logs it and carries on; so does this).
        public static event Action<Exception> Error;

        // host: one frame: clocks, BeforeFrame, Start/Update, coroutines, LateUpdate, layout, AfterFrame.
        public static void RunFrame(float deltaTime)
        {
            Time.frameCount++;
            Time.unscaledDeltaTime = deltaTime;
            Time.deltaTime = deltaTime * Time.timeScale;
            Time.time += Time.deltaTime;
            Time.unscaledTime += deltaTime;
            Time.realtimeSinceStartup += deltaTime;
            BeforeFrame?.Invoke();
            foreach (MonoBehaviour mb in Messages.Running())
            {
                if (!mb.isActiveAndEnabled) continue;
                if (!mb._started) { mb._started = true; Messages.Send(mb, "Start"); }
                if (mb.isActiveAndEnabled) Messages.Send(mb, "Update");
            }
            Coroutine.Step();
            foreach (MonoBehaviour mb in Messages.Running())
                if (mb._started && mb.isActiveAndEnabled) Messages.Send(mb, "LateUpdate");
            UI.LayoutRebuilder.RebuildAll();
            AfterFrame?.Invoke();
        }

        // host: OnApplicationQuit to every live MonoBehaviour, then the scene is torn down (OnDisable/OnDestroy).
        public static void Quit()
        {
            foreach (MonoBehaviour mb in Messages.Running()) Messages.Send(mb, "OnApplicationQuit");
            foreach (GameObject root in GameObject.Roots.ToArray()) Object.Destroy(root);
        }

        // host: sets the active scene's name (SceneManager.GetActiveScene().name) and raises sceneLoaded.
        public static void LoadScene(string name) => SceneManagement.SceneManager.Load(name);

        // host: the screen size in pixels (default 1920 x 1080).
        public static void SetScreenSize(int width, int height) { Screen.width = width; Screen.height = height; }

        // host: a fresh engine for the next test: every object of the scene destroyed without messages. The clocks,
        // the frame count and the assets (textures, sprites, ...) go on, as they do in one process: the mods'
        // statics outlive a game and hold their values.
        public static void Reset()
        {
            foreach (Object o in Object.Live.ToArray()) if (o is GameObject || o is Component) o.MarkDestroyed();
            GameObject.Roots.Clear();
            Coroutine.Clear();
            Time.deltaTime = Time.unscaledDeltaTime = 0f;
            Time.timeScale = 1f;
            SetScreenSize(1920, 1080);
            SceneManagement.SceneManager.Active = default;
            EventSystems.EventSystem.current = null;
        }

        internal static void Report(Exception e)
        {
            System.Console.Error.WriteLine("[Unity] " + e);
            Error?.Invoke(e);
        }
    }
}
