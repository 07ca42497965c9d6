using UnityEngine;

public class LongUpdateDetector : MonoBehaviour
{
    /// <summary>
    /// Threshold in milliseconds; the detector field is never created here and the lifecycle
    /// methods are empty.
    /// </summary>
    public int LongTimeout = 1000;
    EvdaFen.Diagnostics.TimeoutDetector detector;
    bool IsPause=false;
    public LongUpdateDetector()
    {
        
    }

    // Use this for initialization
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void OnApplicationPause(bool pauseStatus)
    {
        
    }

    public void OnApplicationQuit()
    {
    
    }
}
