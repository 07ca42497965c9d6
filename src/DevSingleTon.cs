/*
 * Generic base giving component type T one shared static instance, set in Awake or found lazily in
 * the scene on first access.
 */
using UnityEngine;

public class DevSingleTon<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T instance;

    public static T Instance
    {
        get
        {
            // T is constrained to MonoBehaviour, so this uses Unity's equality, and a destroyed
            // instance also triggers a new search.
            if (DevSingleTon<T>.instance == null)
            {
                DevSingleTon<T>.instance = Object.FindObjectOfType<T>();
            }
            return DevSingleTon<T>.instance;
        }
    }

    public virtual void Awake()
    {
        // A second object's Awake only logs a warning and keeps the instance already held.
        if ((DevSingleTon<T>.instance != null) && (DevSingleTon<T>.instance.GetInstanceID() != base.GetInstanceID()))
        {
            Debug.LogWarning("Mutiple instances of singleton " + base.name, this);
        }
        else
        {
            DevSingleTon<T>.instance = this as T;
        }
    }
}
