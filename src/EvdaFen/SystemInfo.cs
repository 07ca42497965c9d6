/*
 * Wraps UnityEngine.SystemInfo and a few Android Java calls behind static properties, most of
 * which fetch a value once and keep it in a private static field. How a field marks "not fetched
 * yet" varies: references and nullable enums use null, most Int32 fields use 0 (SystemMemorySize
 * uses -1), and cached Boolean fields use false, so a real value equal to its marker is fetched
 * again on every read. The instance constructor only warms the texture-format cache. Density,
 * DeviceUniqueIdentifier and GetSDKLevel reach the Android runtime through AndroidJavaClass, and
 * SystemMemorySize blocks its caller until the main thread has read the value.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using UnityEngine.Rendering;

using EvdaFen.Threading;
using System.Threading;



//
// info about device
//
namespace EvdaFen
{
    public class SystemInfo
    {
        /// <summary>
        /// Pre-fills the SupportsTextureFormat cache for each TextureFormat member whose numeric
        /// value is above zero; members at zero or below are queried only when asked for. Members
        /// sharing a value become cache hits on their second visit, since the key is the Int32.
        /// </summary>
        public SystemInfo()
        {
            foreach (TextureFormat textureFormat in Enum.GetValues(typeof(TextureFormat)))
            {
                if ((Int32)textureFormat > 0)
                {
                    SupportsTextureFormat(textureFormat);
                }
            }
        }

        private static String _DeviceModel;
        public static String DeviceModel
        {
            get
            {
                if (_DeviceModel == null)
                {
                    _DeviceModel = UnityEngine.SystemInfo.deviceModel;
                }
                return _DeviceModel;
            }
        }
        
        private static String _DeviceName;
        public static String DeviceName
        {
            get
            {
                if (_DeviceName == null)
                {
                    _DeviceName = UnityEngine.SystemInfo.deviceName;
                }
                return _DeviceName;
            }
        }
        
        /// <summary>
        /// Nullable so that null, meaning not fetched, stays distinct from every DeviceType value;
        /// GraphicsDeviceType below uses the same scheme.
        /// </summary>
        private static DeviceType? _DeviceType;
        public static DeviceType DeviceType
        {
            get
            {
                if (_DeviceType == null)
                {
                    _DeviceType = UnityEngine.SystemInfo.deviceType;
                }
                return _DeviceType.Value;
            }
        }

        public static Int32 PointsPerPixel
        {
            get
            {
                var ppi = 1.0f;
                return (Int32)ppi;
            }
        }

        /// <summary>
        /// Zero marks not fetched, so a density that truncates to 0 is looked up again through JNI
        /// on every read.
        /// </summary>
        private static Int32 _Density;
        public static Int32 Density
        {
            get
            {
                if (_Density == 0)
                {
                    _Density = getDeviceDensity();
                }

                return _Density;
            }
        }

        /// <summary>
        /// Goes from UnityPlayer.currentActivity to getWindowManager().getDefaultDisplay(), lets
        /// getMetrics fill a fresh DisplayMetrics, then reads its float density field.
        /// </summary>
        private static Int32 getDeviceDensity()
        {
            AndroidJavaClass actClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject activity = actClass.GetStatic<AndroidJavaObject>("currentActivity");
            AndroidJavaObject metrics = new AndroidJavaObject("android.util.DisplayMetrics");
            activity.Call<AndroidJavaObject>("getWindowManager").Call<AndroidJavaObject>("getDefaultDisplay").Call("getMetrics", metrics);

            // The cast drops the fraction: 2.75 becomes 2, 1.5 becomes 1 and 0.75 becomes 0.
            return (Int32)metrics.Get<float>("density");
        }


        private static String _DeviceUniqueIdentifier;
        /// <summary>
        /// IsNullOrEmpty is the marker here, so an empty result from generation is not kept and the
        /// next read runs the whole lookup again.
        /// </summary>
        public static String DeviceUniqueIdentifier
        {
            get
            {
                if (String.IsNullOrEmpty(_DeviceUniqueIdentifier))
                {
                    _DeviceUniqueIdentifier = generateDeviceUniqueIdentifier();
                }
                return _DeviceUniqueIdentifier;
            }
        }

        /// <summary>
        /// Tries sources in order: TelephonyManager.getDeviceId, then Settings.Secure ANDROID_ID on
        /// SDK 23 and above, then the wlan0 address from sysfs. It returns the MD5 hex of the first
        /// non-empty one. step records progress for the error log, and an exception outside the
        /// inner guarded calls ends in Unity's own deviceUniqueIdentifier, returned unhashed.
        /// </summary>
        private static String generateDeviceUniqueIdentifier()
        {
            Int32 step = 0;
            try
            {
                step = 1;
                bool isReadPhoneStateAllowed = true;
                // isSDK23 receives the numeric API level. At 23 or above, isReadPhoneStateAllowed
                // is set false, and only then can the ANDROID_ID branch below run.
                var isSDK23 = GetSDKLevel();
                if (isSDK23>=23)
                {
                    isReadPhoneStateAllowed = false;
                }
                step = 2;
                String id = String.Empty;

                AndroidJavaClass actClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                AndroidJavaObject activity = actClass.GetStatic<AndroidJavaObject>("currentActivity");

                
                AndroidJavaClass contextClass = new AndroidJavaClass("android.content.Context");
                String TELEPHONY_SERVICE = contextClass.GetStatic<String>("TELEPHONY_SERVICE");
                
                // TELEPHONY_SERVICE is read from android.content.Context through JNI and passed to
                // getSystemService, which yields the telephony manager used for getDeviceId.
                AndroidJavaObject phone = activity.Call<AndroidJavaObject>("getSystemService", TELEPHONY_SERVICE);

                var noPermission = false;
                step = 3;
                // Any exception from getDeviceId sets noPermission instead of reaching the outer
                // catch, so the lookup moves on to the next source.
                try
                {
                    id = phone.Call<String>("getDeviceId");
                    UnityEngine.Debug.Log("try1: " + id);
                    
                    
                }
                catch (Exception)
                {
                    noPermission = true;
                }
                
                step = 4;
                // A null Java string arrives as a null C# string; turning it into empty lets the
                // checks below compare against String.Empty alone.
                if( id == null)
                {                    
                    id = String.Empty;
                }
                
                // The condition reduces to noPermission or an empty id. The two inner ifs only
                // log. The ANDROID_ID fallback also needs SDK 23 or above, so below that level an
                // empty id falls through to the address step.
                if (noPermission || (!noPermission && id == String.Empty))
                {
                    if (noPermission)
                    {
                        UnityEngine.Debug.Log("noPermission");
                    }
                    if (!noPermission && id == String.Empty)
                    {
                        UnityEngine.Debug.Log("!noPermission && id == ''");
                    }

                    if (!isReadPhoneStateAllowed)
                    {
                        AndroidJavaClass secureClass = new AndroidJavaClass("android.provider.Settings$Secure");
                        var ANDROID_ID = secureClass.GetStatic<String>("ANDROID_ID");
                        AndroidJavaObject contentResolver = activity.Call<AndroidJavaObject>("getContentResolver");
                        // Settings.Secure.getString is static in Java, hence CallStatic on the
                        // class with the content resolver as first argument; a null answer is
                        // turned into empty as above.
                        id = secureClass.CallStatic<string>("getString", contentResolver, ANDROID_ID);
                        
                        if (id == null)
                        {
                            id = String.Empty;
                        }
                    }
                }

                step = 5;
                // Last source is the first line of the wlan0 address file. Colons are stripped, so
                // aa:bb:cc:dd:ee:ff becomes aabbccddeeff before hashing, and a failed read leaves
                // mac at its initial value.
                if(id == String.Empty)
                {
                    var mac = "00000000000000000000000000000000";
                    try
                    {
                        var fstream = new System.IO.StreamReader("/sys/class/net/wlan0/address");
                        mac = fstream.ReadLine();
                        fstream.Close();
                    }
                    catch (Exception ){ }
                    
                    id = mac.Replace(":",String.Empty);
                }
                step = 6;
                return getMd5Hash(id);
            }
            catch(Exception ex)
            {
                // The log names the last step reached before the exception. The method then falls
                // through to return Unity's deviceUniqueIdentifier, which is not hashed.
                UnityEngine.Debug.LogException(ex);
                UnityEngine.Debug.LogError("Exception: cant get deviceUniqueIdentifier step:" + step +" "+ ex.Message);
            }
            return UnityEngine.SystemInfo.deviceUniqueIdentifier;
        }
        
        /// <summary>
        /// Reads Build.VERSION.SDK_INT, the numeric Android API level such as 23. It is not cached,
        /// so each call crosses JNI, and the using block releases the Java class reference.
        /// </summary>
        public static int GetSDKLevel()
        {
            using (var version = new AndroidJavaClass("android.os.Build$VERSION")) 
            {
                int sdkLevel = version.GetStatic<int>("SDK_INT");
                return sdkLevel;
            }   
        }

        /// <summary>
        /// Empty input returns empty without hashing, which DeviceUniqueIdentifier then declines to
        /// cache. Otherwise the input's Encoding.Default bytes are hashed with MD5.
        /// </summary>
        private static String getMd5Hash(String input)
        {
            if(input == String.Empty)
            {
                return String.Empty;
            }
            
            System.Security.Cryptography.MD5CryptoServiceProvider md5Hasher = new System.Security.Cryptography.MD5CryptoServiceProvider();
            byte[] data = md5Hasher.ComputeHash(System.Text.Encoding.Default.GetBytes(input));
            System.Text.StringBuilder sBuilder = new System.Text.StringBuilder();
            
            for (int i = 0; i < data.Length; i++)
            {
                // Each of the 16 digest bytes becomes two lowercase, zero-padded hex digits (byte
                // 10 gives 0a), so any non-empty input yields 32 characters.
                sBuilder.Append(data[i].ToString("x2"));
            }
            
            return sBuilder.ToString();  // Return the hexadecimal string.
        }


        /// <summary>
        /// Zero marks not fetched here and in the other cached Int32 properties, so a device
        /// reporting 0 is queried again on every read, though the returned value is the same.
        /// </summary>
        private static Int32 _GraphicDeviceId;
        public static Int32 GraphicsDeviceID
        {
            get
            {
                if (_GraphicDeviceId == 0)
                {
                    _GraphicDeviceId = UnityEngine.SystemInfo.graphicsDeviceID;
                }
                return _GraphicDeviceId;
            }
        }
        
        private static String _GraphicsDeviceName;
        public static String GraphicsDeviceName
        {
            get
            {
                if (_GraphicsDeviceName == null)
                {
                    _GraphicsDeviceName = UnityEngine.SystemInfo.graphicsDeviceName;
                }
                return _GraphicsDeviceName;
            }
        }
        
        private static GraphicsDeviceType? _GraphicsDeviceType;
        public static GraphicsDeviceType GraphicsDeviceType
        {
            get
            {
                if (_GraphicsDeviceType == null)
                {
                    _GraphicsDeviceType = UnityEngine.SystemInfo.graphicsDeviceType;
                }
                return _GraphicsDeviceType.Value;
            }
        }
        
        private static String _GraphicsDeviceVendor;
        public static String GraphicsDeviceVendor
        {
            get
            {
                if (_GraphicsDeviceVendor == null)
                {
                    _GraphicsDeviceVendor = UnityEngine.SystemInfo.graphicsDeviceVendor;
                }
                return _GraphicsDeviceVendor;
            }
        }
        
        private static Int32 _GraphicsDeviceVendorID;
        public static Int32 GraphicsDeviceVendorID
        {
            get
            {
                if (_GraphicsDeviceVendorID == 0)
                {
                    _GraphicsDeviceVendorID = UnityEngine.SystemInfo.graphicsDeviceVendorID;
                }
                return _GraphicsDeviceVendorID;
            }
        }
        
        private static String _GraphicsDeviceVersion;
        public static String GraphicsDeviceVersion
        {
            get
            {
                if (_GraphicsDeviceVersion == null)
                {
                    _GraphicsDeviceVersion = UnityEngine.SystemInfo.graphicsDeviceVersion;
                }
                return _GraphicsDeviceVersion;
            }
        }
        
        private static Int32 _GraphicsMemorySize;
        public static Int32 GraphicsMemorySize
        {
            get
            {
                if (_GraphicsMemorySize == 0)
                {
                    _GraphicsMemorySize = UnityEngine.SystemInfo.graphicsMemorySize;
                }
                return _GraphicsMemorySize;
            }
        }
        
        private static Int32 _GraphicsPixelFillrate;
        public static Int32 GraphicsPixelFillrate
        {
            get
            {
                _GraphicsPixelFillrate = 0;
                return _GraphicsPixelFillrate;
            }
        }
        
        private static Int32 _GraphicsShaderLevel;
        public static Int32 GraphicsShaderLevel
        {
            get
            {
                if (_GraphicsShaderLevel == 0)
                {
                    _GraphicsShaderLevel = UnityEngine.SystemInfo.graphicsShaderLevel;
                }
                return _GraphicsShaderLevel;
            }
        }

        private static Int32 _MaxTextureSize;
        public static Int32 MaxTextureSize
        {
            get
            {
                if (_MaxTextureSize == 0)
                {
                    _MaxTextureSize = UnityEngine.SystemInfo.maxTextureSize;
                }
                return _MaxTextureSize;
            }
        }
        
        /// <summary>
        /// Not cached; every read asks Unity directly.
        /// </summary>
        public static NPOTSupport NpotSupport
        {
            get
            {
                return UnityEngine.SystemInfo.npotSupport;
            }
        }
        
        private static String _OperatingSystem;
        public static String OperatingSystem
        {
            get
            {
                if (_OperatingSystem == null)
                {
                    _OperatingSystem = UnityEngine.SystemInfo.operatingSystem;
                }
                return _OperatingSystem;
            }
        }
        
        private static Int32 _ProcessorCount;
        public static Int32 ProcessorCount
        {
            get
            {
                if (_ProcessorCount == 0)
                {
                    _ProcessorCount = UnityEngine.SystemInfo.processorCount;
                }
                return _ProcessorCount;
            }
        }
        
        private static String _ProcessorType;
        public static String ProcessorType
        {
            get
            {
                if (_ProcessorType == null)
                {
                    _ProcessorType = UnityEngine.SystemInfo.deviceModel;
                }
                return _ProcessorType;
            }
        }
        
        private static Int32 _SupportedRenderTargetCount;
        public static Int32 SupportedRenderTargetCount
        {
            get
            {
                if (_SupportedRenderTargetCount == 0)
                {
                    _SupportedRenderTargetCount = UnityEngine.SystemInfo.supportedRenderTargetCount;
                }
                return _SupportedRenderTargetCount;
            }
        }

        /// <summary>
        /// Boolean caches treat false as not fetched. A true answer is kept for the rest of the
        /// process, while a false answer is asked of Unity again on every read. The Boolean
        /// Supports properties below that read Unity follow the same rule.
        /// </summary>
        private static Boolean _Supports3DTextures;
        public static Boolean Supports3DTextures
        {
            get
            {
                if (_Supports3DTextures == false)
                {
                    _Supports3DTextures = UnityEngine.SystemInfo.supports3DTextures;
                }
                return _Supports3DTextures;
            }
        }
        
        private static Boolean _SupportsAccelerometer;
        public static Boolean SupportsAccelerometer
        {
            get
            {
                if (_SupportsAccelerometer == false)
                {
                    _SupportsAccelerometer = UnityEngine.SystemInfo.supportsAccelerometer;
                }
                return _SupportsAccelerometer;
            }
        }
        
        private static Boolean _SupportsComputeShaders;
        public static Boolean SupportsComputeShaders
        {
            get
            {
                if (_SupportsComputeShaders == false)
                {
                    _SupportsComputeShaders = UnityEngine.SystemInfo.supportsComputeShaders;
                }
                return _SupportsComputeShaders;
            }
        }
        
        private static Boolean _SupportsGyroscope;
        public static Boolean SupportsGyroscope
        {
            get
            {
                if (_SupportsGyroscope == false)
                {
                    _SupportsGyroscope = UnityEngine.SystemInfo.supportsGyroscope;
                }
                return _SupportsGyroscope;
            }
        }
        
        private static Boolean _SupportsImageEffects;
        public static Boolean SupportsImageEffects
        {
            get
            {
                if (_SupportsImageEffects == false)
                {
                    _SupportsImageEffects = UnityEngine.SystemInfo.supportsImageEffects;
                }
                return _SupportsImageEffects;
            }
        }

        private static Boolean _SupportsInstancing;
        public static Boolean SupportsInstancing
        {
            get
            {
                if (_SupportsInstancing == false)
                {
                    _SupportsInstancing = UnityEngine.SystemInfo.supportsInstancing;
                }
                return _SupportsInstancing;
            }
        }
        
        private static Boolean _SupportsLocationService;
        public static Boolean SupportsLocationService
        {
            get
            {
                if (_SupportsLocationService == false)
                {
                    _SupportsLocationService = UnityEngine.SystemInfo.supportsLocationService;
                }
                return _SupportsLocationService;
            }
        }

        private static Boolean _SupportsRenderTextures;
        public static Boolean SupportsRenderTextures
        {
            get
            {
                _SupportsRenderTextures = true;
                return _SupportsRenderTextures;
            }
        }

        /// <summary>
        /// Lazily created cache keyed by the format's Int32 value and filled ahead of time by the
        /// constructor. Unlike the Boolean properties, a false answer is stored and reused, because
        /// TryGetValue tells a missing key from a stored false.
        /// </summary>
        private static Dictionary<Int32, Boolean> _SupportsTextureFormat;
        public static Boolean SupportsTextureFormat(TextureFormat textureFormat)
        {
            if (_SupportsTextureFormat == null)
            {
                _SupportsTextureFormat = new Dictionary<Int32, Boolean>();
            }
            var value = false;
            if (!_SupportsTextureFormat.TryGetValue((Int32)textureFormat, out value))
            {
                // The chained assignment stores Unity's answer and sets the value returned below
                // in one step.
                _SupportsTextureFormat[(Int32)textureFormat] = value = UnityEngine.SystemInfo.SupportsTextureFormat(textureFormat);
            }
            return value;
        }

        private static Boolean _SupportsRenderToCubemap;
        public static Boolean SupportsRenderToCubemap
        {
            get
            {
                if (_SupportsRenderToCubemap == false)
                {
                    _SupportsRenderToCubemap = UnityEngine.SystemInfo.supportsRenderToCubemap;
                }
                return _SupportsRenderToCubemap;
            }
        }
        
        private static Boolean _SupportsShadows;
        public static Boolean SupportsShadows
        {
            get
            {
                if (_SupportsShadows == false)
                {
                    _SupportsShadows = UnityEngine.SystemInfo.supportsShadows;
                }
                return _SupportsShadows;
            }
        }

        private static Boolean _SupportsSparseTextures;
        public static Boolean SupportsSparseTextures
        {
            get
            {
                if (_SupportsSparseTextures == false)
                {
                    _SupportsSparseTextures = UnityEngine.SystemInfo.supportsSparseTextures;
                }
                return _SupportsSparseTextures;
            }
        }
        
        private static Int32 _SupportsStencil;
        public static Int32 SupportsStencil
        {
            get
            {
                _SupportsStencil = 1;
                return _SupportsStencil;
            }
        }
        
        private static Boolean _SupportsVertexPrograms;
        public static Boolean SupportsVertexPrograms
        {
            get
            {
                if (_SupportsVertexPrograms == false)
                {
                    _SupportsVertexPrograms = UnityEngine.SystemInfo.supportsVertexPrograms;
                }
                return _SupportsVertexPrograms;
            }
        }
        
        private static Boolean _SupportsVibration;
        public static Boolean SupportsVibration
        {
            get
            {
                if (_SupportsVibration == false)
                {
                    _SupportsVibration = UnityEngine.SystemInfo.supportsVibration;
                }
                return _SupportsVibration;
            }
        }
        
        /// <summary>
        /// -1 marks not fetched, so a reported 0 is still cached. The read goes through
        /// RunInMainThread, and the getter returns only once the main-thread action has stored the
        /// value.
        /// </summary>
        private static Int32 _systemMemorySize = -1;
        public static Int32 SystemMemorySize
        {
            get
            {
                if (_systemMemorySize == -1)
                {
                    RunInMainThread(()=>
                    {
                        _systemMemorySize = UnityEngine.SystemInfo.systemMemorySize;
                    });
                }
                return _systemMemorySize;
            }
        }


        /// <summary>
        /// Hands Action to UIThreadDispatcher and sleeps the calling thread in 1 ms steps until the
        /// wrapper sets isDone after Action returns. The caller therefore blocks for as long as the
        /// main thread takes to reach and run it.
        /// </summary>
        private static void RunInMainThread(Action Action)
        {
            bool isDone = false;
            UIThreadDispatcher.Instance.InvokeOrEnqueueOnMainThread(()=>
            {
                Action();
                isDone = true;
            });
            while(!isDone){
                Thread.Sleep(1);
            }
        }
    }
}
