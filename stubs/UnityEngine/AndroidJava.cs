// Stand-in for the engine's Java bridge (UnityEngine.AndroidJavaObject/AndroidJavaClass): there is no Java VM off Android, so every call throws as the engine's does.
using System;

namespace UnityEngine
{
    public class AndroidJavaException : Exception { public AndroidJavaException(string message) : base(message) { } }

    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args) { throw NoJava(className); }
        internal AndroidJavaObject() { }
        internal static Exception NoJava(string what) { return new AndroidJavaException("Java is only on Android: " + what); }
        public void Call(string methodName, params object[] args) { throw NoJava(methodName); }
        public T Call<T>(string methodName, params object[] args) { throw NoJava(methodName); }
        public void CallStatic(string methodName, params object[] args) { throw NoJava(methodName); }
        public T CallStatic<T>(string methodName, params object[] args) { throw NoJava(methodName); }
        public T Get<T>(string fieldName) { throw NoJava(fieldName); }
        public T GetStatic<T>(string fieldName) { throw NoJava(fieldName); }
        /// <summary>
        /// Does nothing here, because no Java reference is ever held; the engine's Dispose releases
        /// the Java object.
        /// </summary>
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) { throw NoJava(className); }
    }

    public delegate void AndroidJavaRunnable();

    public static class AndroidJNI
    {
        public static int AttachCurrentThread() { throw AndroidJavaObject.NoJava("AttachCurrentThread"); }
        public static int DetachCurrentThread() { throw AndroidJavaObject.NoJava("DetachCurrentThread"); }
    }
}
