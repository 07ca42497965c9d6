/*
 * Loads a prefab by asset bundle name and prefab name through a PrefabLoader, instantiates it as a
 * child of this object at the local origin, and then fires Loaded or LoadError. One enumerator,
 * LoadImpl, serves both entry points. Load runs it as a coroutine, and LoadNow drains it to the
 * end within the current frame. The prefab, its instance and the loader are shared state that
 * Unload releases before a reload and when the object is destroyed.
 */
using System;
using System.Collections;
using AdvancedInspector;
using UnityEngine;
using UnityEngine.Events;

public class ArtLoader : MonoBehaviour
{
    //  Settings  ===============================================
    [Header("Settings")]
    public string AssetBundleName;
    public string PrefabName;
    public UnityEvent Loaded;
    public UnityEvent LoadError;
    //  Runtime =================================================
    [Header("Runtime")]
    public GameObject Prefab;
    public Transform Art;
    private EvdaFen.Loader.PrefabLoader prefabLoader;
    private Coroutine loadCorontine;

    //  Core  ==================================================
    public void Load(System.Action exceptionCallback)
    {
        // loadCorontine is not cleared when a load finishes, so every later call also stops it and
        // unloads the art left by the previous load before starting again.
        if (loadCorontine != null) {
            StopCoroutine(loadCorontine);
            loadCorontine = null;
            Unload();
        }

        loadCorontine = StartCoroutine(LoadAsync(exceptionCallback));
    }

    [ContextMenu("Load Now"), Inspect]
    private void LoadNow()
    {
        // Inspector and context-menu entry point: clears any existing art, then runs the whole
        // load immediately.
        Unload();
        LoadSync();
    }

    private void OnDestroy()
    {
        Unload();
    }

    private void Unload()
    {
        if (Art) {
            // Destroy is deferred and meant for play mode; in edit mode the instance has to be
            // removed with DestroyImmediate.
            if (Application.isPlaying)
                Destroy(Art.gameObject);
            else
                DestroyImmediate(Art.gameObject);
            Art = null;
        }
        Prefab = null;
        // Hands the loader back through its Unload and drops the reference, so the next load gets
        // one from GetOrCreate.
        if (prefabLoader != null) {
            prefabLoader.Unload();
            prefabLoader = null;
        }
    }

    private void LoadSync(System.Action exceptionCallback = null)
    {
        var iter = LoadImpl(true, exceptionCallback);
        // Draining the enumerator runs every step now and discards whatever it yields, so nothing
        // the loader yields is waited on across frames.
        while (iter.MoveNext()) {
        }
    }

    private IEnumerator LoadAsync(System.Action exceptionCallback)
    {
        return LoadImpl(false, exceptionCallback);
    }

    private IEnumerator LoadImpl(bool sync, System.Action exceptionCallback)
    {
        // With either name missing the load ends quietly: neither event fires and
        // exceptionCallback is not called.
        if (string.IsNullOrEmpty(AssetBundleName) || string.IsNullOrEmpty(PrefabName)) {
            yield break;
        }
        prefabLoader = EvdaFen.Loader.PrefabLoader.GetOrCreate(AssetBundleName, PrefabName);
        // Re-yields each step of the loader's enumerator, so the coroutine waits on whatever the
        // loader yields.
        var iter = prefabLoader.Load(true);
        while (iter.MoveNext()) {
            yield return iter.Current;
        }
        Prefab = prefabLoader.Prefab;
        // Unity's bool conversion treats a missing or destroyed prefab as false. On failure the
        // order is: log the error, call exceptionCallback, then raise LoadError.
        if (!prefabLoader.Prefab) {
            Debug.LogError(string.Format("Error Loading Prefab: {0} from {1}", PrefabName, prefabLoader.From), this);
            if (exceptionCallback != null) {
                exceptionCallback();
            }
            RaiseLoadFailed();
            yield break;
        }
        var g = Instantiate(prefabLoader.Prefab);
        Art = g.transform;
        // Setting parent keeps the world pose, so the local transform is reset afterwards to sit
        // exactly at this object's origin with identity rotation and unit scale.
        Art.parent = transform;
        Art.localPosition = Vector3.zero;
        Art.localRotation = Quaternion.identity;
        Art.localScale = Vector3.one;
        RaiseLoaded();
    }

    [ContextMenu("Raise Loaded"), Inspect]
    public void RaiseLoaded()
    {
        Loaded.Invoke();
    }

    [ContextMenu("Raise Load Failed"), Inspect]
    public void RaiseLoadFailed()
    {
        LoadError.Invoke();
    }

}
