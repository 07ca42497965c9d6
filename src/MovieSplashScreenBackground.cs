using UnityEngine;

/// <summary>
/// Fit is empty, so this component currently only caches its UITexture.
/// </summary>
public class MovieSplashScreenBackground : MonoBehaviour
{
    UITexture BackgroundUITexture;

    int lastLength;
    void Awake()
    {
        BackgroundUITexture = GetComponent<UITexture>();
    }

    // Use this for initialization
    void Start()
    {
        Fit();
    }
    // Update is called once per frame
    void Update()
    {
        Fit();
    }

    void Fit()
    {
    }

}
