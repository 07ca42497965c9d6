// Tests of the engine stand-in's rules that the game rests on: lifecycle order, coroutine and Invoke timing,
// activation through parents, blank prefabs from Resources, rotation math.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class EngineLog : MonoBehaviour
    {
        public static readonly List<string> Calls = new List<string>();
        public int pings;
        void Awake() { Calls.Add("Awake"); }
        void OnEnable() { Calls.Add("OnEnable"); }
        void Start() { Calls.Add("Start"); }
        void Update() { Calls.Add("Update"); }
        void LateUpdate() { Calls.Add("LateUpdate"); }
        void OnDisable() { Calls.Add("OnDisable"); }
        void OnDestroy() { Calls.Add("OnDestroy"); }
        void Ping() { pings++; }
        public IEnumerator Wait(float seconds) { Calls.Add("wait"); yield return new WaitForSeconds(seconds); Calls.Add("waited"); }
    }

    public class EngineTestPanel : MonoBehaviour
    {
        public BoxCollider hitArea;
        [SerializeField] Camera viewCamera;
        public Camera ViewCamera { get { return viewCamera; } }
    }

    public class EngineFinder : MonoBehaviour
    {
        public static bool Found;
        void Awake() { Found = FindObjectOfType<EngineTestPanel>() != null; }
    }

    public class EngineTests
    {
        public EngineTests() { EngineHost.Reset(); EngineLog.Calls.Clear(); EngineFinder.Found = false; }

        [Fact]
        public void LifecycleRunsInTheEnginesOrder()
        {
            var go = new GameObject("logger");
            go.AddComponent<EngineLog>();
            Assert.Equal(new[] { "Awake", "OnEnable" }, EngineLog.Calls);
            EngineHost.RunFrames(2, 0.1f);
            Assert.Equal(new[] { "Awake", "OnEnable", "Start", "Update", "LateUpdate", "Update", "LateUpdate" }, EngineLog.Calls);
            EngineLog.Calls.Clear();
            go.SetActive(false);
            Object.Destroy(go);
            Assert.True(go != null);               // destroyed at the end of the frame
            EngineHost.RunFrame(0.1f);
            Assert.Equal(new[] { "OnDisable", "OnDestroy" }, EngineLog.Calls);
            Assert.True(go == null);
        }

        [Fact]
        public void ABuiltSceneWakesAfterAllItsObjectsExist()
        {
            EngineHost.BuildScene(() =>
            {
                new GameObject("finder").AddComponent<EngineFinder>();   // its Awake looks for the panel made after it
                new GameObject("panel").AddComponent<EngineTestPanel>();
                Assert.False(EngineFinder.Found);
            });
            Assert.True(EngineFinder.Found);
        }

        [Fact]
        public void WaitForSecondsAndInvokeCountGameTime()
        {
            var log = new GameObject("logger").AddComponent<EngineLog>();
            log.StartCoroutine(log.Wait(0.5f));
            log.Invoke("Ping", 0.5f);
            log.InvokeRepeating("Ping", 1f, 0.25f);
            EngineHost.RunFrame(0.25f);
            Assert.DoesNotContain("waited", EngineLog.Calls);
            Assert.Equal(0, log.pings);
            EngineHost.RunFrame(0.25f);            // time 0.5
            Assert.Contains("waited", EngineLog.Calls);
            Assert.Equal(1, log.pings);
            EngineHost.RunFrames(3, 0.25f);        // time 1.25: repeating at 1.0 and 1.25
            Assert.Equal(3, log.pings);
            log.CancelInvoke("Ping");
            EngineHost.RunFrames(2, 0.25f);
            Assert.Equal(3, log.pings);
        }

        [Fact]
        public void ActivationFollowsTheParent()
        {
            var parent = new GameObject("parent");
            parent.SetActive(false);
            var child = new GameObject("child");
            child.transform.SetParent(parent.transform);
            child.AddComponent<EngineLog>();
            Assert.True(child.activeSelf);
            Assert.False(child.activeInHierarchy);
            Assert.Empty(EngineLog.Calls);           // no Awake while inactive
            Assert.Null(GameObject.Find("child"));
            parent.SetActive(true);
            Assert.Equal(new[] { "Awake", "OnEnable" }, EngineLog.Calls);
            Assert.Same(child, GameObject.Find("child"));
            Assert.Same(child.transform, parent.transform.Find("child"));
        }

        [Fact]
        public void SceneLoadsAtTheEndOfTheFrameAndKeepsDontDestroyOnLoad()
        {
            var kept = new GameObject("kept");
            Object.DontDestroyOnLoad(kept);
            var old = new GameObject("old");
            var load = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync("Next");
            load.allowSceneActivation = false;
            EngineHost.RunFrame(0.1f);
            Assert.True(old != null);                // held back
            load.allowSceneActivation = true;
            EngineHost.RunFrame(0.1f);
            Assert.True(load.isDone && old == null && kept != null);
            Assert.Equal("Next", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void ResourcesGivesABlankPrefabForAComponentName()
        {
            var prefab = Resources.Load<GameObject>("Views/UI/EngineTestPanel");
            var panel = prefab.GetComponent<EngineTestPanel>();
            Assert.NotNull(panel.hitArea);
            Assert.NotNull(panel.ViewCamera);
            Assert.Same(prefab.transform, panel.hitArea.transform.parent);
            Assert.DoesNotContain(prefab, EngineHost.RootObjects);   // an asset, not in the scene

            var copy = Object.Instantiate(prefab).GetComponent<EngineTestPanel>();
            Assert.Contains(copy.gameObject, EngineHost.RootObjects);
            Assert.NotSame(panel.hitArea, copy.hitArea);
            Assert.Same(copy.transform, copy.hitArea.transform.parent); // references point into the copy
        }

        [Fact]
        public void RotationsFollowTheEnginesConventions()
        {
            Vector3 right = Quaternion.Euler(0f, 90f, 0f) * Vector3.forward;
            Assert.Equal(1f, right.x, 4); Assert.Equal(0f, right.z, 4);
            Vector3 down = Quaternion.Euler(90f, 0f, 0f) * Vector3.forward;
            Assert.Equal(-1f, down.y, 4);
            Vector3 e = Quaternion.Euler(30f, 45f, 60f).eulerAngles;
            Assert.Equal(30f, e.x, 3); Assert.Equal(45f, e.y, 3); Assert.Equal(60f, e.z, 3);

            var parent = new GameObject("p").transform;
            parent.position = new Vector3(1f, 0f, 0f);
            parent.rotation = Quaternion.Euler(0f, 90f, 0f);
            var child = new GameObject("c").transform;
            child.SetParent(parent, false);
            child.localPosition = new Vector3(0f, 0f, 1f);
            Assert.True(child.position == new Vector3(2f, 0f, 0f), child.position.ToString());
        }
    }
}
