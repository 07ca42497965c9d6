/*
 * Shows a splash screen and starts loading the game scene behind it. In Async mode, Start builds a
 * plain white texture for the Intermediate layer, starts an asynchronous load with scene
 * activation held back, and turns on the Update state machine. Update fades the Background out,
 * then fades the Intermediate layer. When that finishes, it calls ActivateScene to let the held
 * load complete. Other coroutines offer alternative fade, progress-wait and video-then-load paths,
 * and they share the LevelAsync handle. Every path that touches LevelAsync needs one of the load
 * coroutines to have assigned it first.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using System;

namespace EvdaFen
{
    public class MovieSplashScreen : MonoBehaviour
    {
        public bool Async = false;

        public string VideoFileName;
        public Color BackgroundColor = Color.black;
        public FullScreenMovieScalingMode ScalingMode = FullScreenMovieScalingMode.AspectFill;

        public string GameSceneName;
        /// <summary>
        /// Stays -1 until Awake stores the current build index; NextLevelIndex then points at the
        /// scene after the splash (splash at index 0 loads index 1).
        /// </summary>
        private int CurrentLevelIndex = -1;

        public UITexture Background;
        public UITexture Foreground;
        
        public UITexture Intermediate;

        private int NextLevelIndex
        {
            get
            {
                return CurrentLevelIndex + 1;
            }
        }

        private AsyncOperation LevelAsync;
        private int PressCount = 0;

        void Awake()
        {

            UnityPlayerAndroid.HideNavigationUI();

            CurrentLevelIndex = Application.loadedLevel;

        }
        void Start()
        {
            if (Background != null)
            {
                Background.mainTexture = (Texture)Resources.Load("Icons/omg_splash_1024x600_comp") as Texture;
                var memorySize = UnityEngine.SystemInfo.systemMemorySize;
                Background.mainTexture = (Texture)Resources.Load("Icons/omg_splash_1024x600") as Texture;
            }
            if (Foreground != null)
            {
                var memorySize = UnityEngine.SystemInfo.systemMemorySize;
                Foreground.mainTexture = (Texture)Resources.Load("omg_splash") as Texture;
            }

            if (Async)
            {
                // 256 entries match the 16x16 texture, because SetPixels needs exactly
                // width*height colours.
                Color[] colors = new Color[256];
                Texture2D _texture = new Texture2D(16, 16, TextureFormat.ARGB32, false);
                for (int i = 0; i < 256; i++)
                {
                    colors[i] = Color.white;
                    colors[i].a = 255f;
                }
                _texture.SetPixels(colors);
                // Uploads the pixels to the GPU without mipmaps and leaves the texture readable.
                _texture.Apply(false, false);
                Intermediate.mainTexture = _texture;

                // Enables the two-phase fade in Update, which ends by calling ActivateScene on the
                // LevelAsync set by the coroutine started next.
                DoUpdate = true;
                StartCoroutine(LoadSceneCoroutine());
            }


            if (!string.IsNullOrEmpty(VideoFileName))
            {
            }
        }

        /// <summary>
        /// Assumes both Background and Foreground are assigned, since neither reference is
        /// null-checked before reading mainTexture.
        /// </summary>
        public void DestroyTextures()
        {
            if (Background.mainTexture != null)
            {
                DestroyObject(Background.mainTexture);
                Background.mainTexture = null;
            }
            if (Foreground.mainTexture != null)
            {
                DestroyObject(Foreground.mainTexture);
                Foreground.mainTexture = null;
            }        
        }

    	/// <summary>
    	/// Requires LevelAsync to be set already. While allowSceneActivation is false, Unity holds
    	/// an async load at about 0.9 progress, and setting it true lets the switch proceed.
    	/// </summary>
    	[ContextMenu("Something")]
        public void ActivateScene()
        {
            Debug.Log("Progress:" + LevelAsync.progress);
            LevelAsync.allowSceneActivation = true;
            System.GC.Collect();
        }

        IEnumerator LoadAndActivate()
        {
            LevelAsync = SceneManager.LoadSceneAsync(GameSceneName);
            LevelAsync.allowSceneActivation = true;
            yield break;
        }

        /// <summary>
        /// Each loop runs ten steps 0.05 s apart with alpha = count/10, so 0.9, 0.8 … 0.0, about
        /// half a second per loop; scene activation is released only after both loops.
        /// </summary>
        IEnumerator FadeTextures()
        {
            int count = 10;
            while (count > 0)
            {
                yield return new WaitForSeconds(0.05f);
                count--;
                float alpha = (count / (float)10);
                float back = 1 - (alpha);
                Color backcol = Background.color;
                backcol.a = alpha;
                Background.color = backcol;

                Color forecol = Intermediate.color;
                forecol.a = 1f - alpha;
            }
            Debug.Log("Done 1");
            count = 10;
            while (count > 0)
            {
                yield return new WaitForSeconds(0.05f);
                count--;
                float alpha = (count / (float)10);
                float back = 1 - (alpha);
                Color backcol = Intermediate.color;
                backcol.a = alpha;
                Color forecol = Foreground.color;
                forecol.a = alpha;
                Intermediate.color = forecol;
            }

            Debug.Log("Done Fade");

            LevelAsync.allowSceneActivation = true;
            yield break;

        }
        /// <summary>
        /// Maps load progress 0–0.9 onto crossfade alphas, for example progress 0.45 gives
        /// Foreground 0.5 and Background 0.5. It polls every 0.05 s until the load reaches the 0.9
        /// hold point or finishes.
        /// </summary>
        IEnumerator WaitScene()
        {
            while (!LevelAsync.isDone && LevelAsync.progress < 0.9)
            {
                Debug.Log("LevelAsync:" + LevelAsync.progress);
                if (LevelAsync.progress >= 0.9f)
                {
                    break;
                }
                float alpha = LevelAsync.progress / 0.9f;
                float back = 1 - (alpha);
                Background.finalAlpha = back;
                Foreground.finalAlpha = alpha;

                yield return new WaitForSeconds(0.05f);
            }
            Debug.Log("Scene loaded!!");
            yield break;
        }
        /// <summary>
        /// Fade state for Update: Scene selects the phase (1 or 2), and Delta counts down from 1 by
        /// frame time within each phase.
        /// </summary>
        bool DoUpdate = false;
        int Scene = 1;
        float Delta = 1f;
        /// <summary>
        /// Phase 1 sets Background alpha to |Delta| until Delta reaches 0, then resets Delta to 1
        /// for phase 2. Phase 2 copies Background's colour into Intermediate with alpha |Delta|. At
        /// 60 fps each phase lasts about 60 frames, roughly one second.
        /// </summary>
        public void Update()
        {
            if (!DoUpdate)
                return;
            switch (Scene)
            {
                case 1:
                    {
                        var alpha = Mathf.Abs(Delta);
                        var bcol = Background.color;
                        bcol.a = alpha;
                        Background.color = bcol;
                        Delta -= Time.deltaTime;
                        if (Delta <= 0f)
                        {
                            Scene = 2;
                            Delta = 1;
                        }
                    }
                    break;
                case 2:
                    {
                        var alpha = Mathf.Abs(Delta);
                        var bcol = Background.color;
                        bcol.a = alpha;
                        Intermediate.color = bcol;
                        Delta -= Time.deltaTime;
                        if (Delta <= 0f)
                        {
                            DoUpdate = false;
                            ActivateScene();
                        }
                    }
                    break;
            }
        }
        /// <summary>
        /// An empty GameSceneName loads by build index (NextLevelIndex), otherwise by name in
        /// Single mode, which replaces the open scenes. Activation is disabled so the load waits
        /// for ActivateScene or PlayVideoCoroutine.
        /// </summary>
        IEnumerator LoadSceneCoroutine()
        {
            if (String.IsNullOrEmpty(GameSceneName))
                LevelAsync = Application.LoadLevelAsync(NextLevelIndex);
            else
                LevelAsync = SceneManager.LoadSceneAsync(GameSceneName, LoadSceneMode.Single);
            LevelAsync.allowSceneActivation = false;
            yield return LevelAsync;
        }

        /// <summary>
        /// Handheld.PlayFullScreenMovie plays until the movie ends or input cancels it. Afterwards,
        /// the Async path only releases the pending load if one exists, while the other path loads
        /// synchronously by index or by name.
        /// </summary>
        IEnumerator PlayVideoCoroutine()
        {
            Handheld.PlayFullScreenMovie(VideoFileName, BackgroundColor, FullScreenMovieControlMode.CancelOnInput, ScalingMode);
            yield return new WaitForEndOfFrame();

            //start level loader code
            if (Background != null)
                Background.gameObject.SetActive(true);

            if (Async)
            {
    			if(LevelAsync!=null)
    	            LevelAsync.allowSceneActivation = true;
            }
            else
                if (String.IsNullOrEmpty(GameSceneName))
                Application.LoadLevel(NextLevelIndex);
            else
                Application.LoadLevel(GameSceneName);
        }
    }
}
