/*
 * Provides one shared key-value preference store that forwards to an IPreferences backend, here a
 * PreferencesDB opened in the private constructor. It also keeps two records of install, launch
 * and reset history. Instantiate builds the instance and attaches a PermanentInternalPreferences
 * and an ApplicationInternalPreferences. Both read and write through that instance under the key
 * prefixes "permanent:" and "application:", and Instantiate runs their launch bookkeeping in a
 * fixed order. DeleteAll wipes the backend, but it backs up the permanent record first, restores
 * it afterwards and counts the reset. Each get, set and delete call checks the backend first, so
 * after Close reads return their defaults and writes are dropped.
 */
using System;
using System.Text;
using System.Collections;
using EvdaFen.Diagnostics;
using UnityEngine;

namespace EvdaFen.IO
{
    public class Preferences
    {
        // Private, internal use preferences object.
        IPreferences PrefsImpl; 

        /// <summary>
        /// Backing field of Instance. It is public, so code can also assign it directly and skip
        /// the private setter.
        /// </summary>
        public static Preferences _instance;

        /// <summary>
        /// Opens or creates the backing database at once, so the object can store values as soon as
        /// it exists. The two history records are attached afterwards by Instantiate.
        /// </summary>
        private Preferences()
        {
            PrefsImpl = new PreferencesDB();
            PrefsImpl.OpenOrCreate();
        }

        public PermanentInternalPreferences PermanentPreferences { get; private set; }

        public ApplicationInternalPreferences ApplicationPreferences { get; private set; }

        public IPreferences GetImpl()
        {
            return PrefsImpl;
        }

        public static void MigratePreferences(Preferences preferences)
        {
        }

        #region Get Calls
        /// <summary>
        /// A closed store reports every key as absent.
        /// </summary>
        public bool HasKey(string key)
        {
            if(PrefsImpl == null)
                return false;

            return PrefsImpl.HasKey(key);
        }

        public int GetInt(string key)
        {
            return GetInt(key, 0);
        }

        public int GetInt(string key, int defaultValue)
        {
            if(PrefsImpl == null)
                return defaultValue;

            return PrefsImpl.GetInt(key, defaultValue);
        }

        /// <summary>
        /// There is no overload with a default; a closed store gives false.
        /// </summary>
        public bool GetBool(string key)
        {
            if(PrefsImpl == null)
                return false;

            return PrefsImpl.GetBool(key);
        }

        public float GetFloat(string key)
        {
            return GetFloat(key, 0f);
        }

        public float GetFloat(string key, float defaultValue)
        {
            if(PrefsImpl == null)
                return defaultValue;

            return PrefsImpl.GetFloat(key, defaultValue);
        }

        public string GetString(string key)
        {
            return GetString(key, string.Empty);
        }

        public string GetString(string key, string defaultValue)
        {
            if(PrefsImpl == null)
                return defaultValue;

            return PrefsImpl.GetString(key, defaultValue);
        }

        /// <summary>
        /// The default is null, so callers can tell an absent date from a stored one.
        /// </summary>
        public DateTime? GetDateTime(string key)
        {
            return GetDateTime(key, null);
        }

        public DateTime? GetDateTime(string key, DateTime? defaultValue)
        {
            if (PrefsImpl == null)
                return defaultValue;

            return PrefsImpl.GetDateTime(key, defaultValue);
        }

        public Hashtable GetHashtable(string key)
        {
            return GetHashtable(key, null);
        }

        public Hashtable GetHashtable(string key, Hashtable defaultValue)
        {
            if(PrefsImpl == null) 
                return defaultValue;

            return PrefsImpl.GetHashtable(key, defaultValue);
        }

        public ArrayList GetArrayList(string key, ArrayList defaultValue = null)
        {
            if(PrefsImpl == null) {
                return defaultValue;
            }

            return PrefsImpl.GetArrayList(key, defaultValue);
        }
        #endregion

        #region Set Calls
        public void SetInt(string key, int value)
        {
            if(PrefsImpl == null)
                return;

            PrefsImpl.SetInt(key, value);
        }

        public void SetBool(string key, bool value)
        {
            if(PrefsImpl == null)
                return;

            PrefsImpl.SetBool(key, value);
        }

        public void SetFloat(string key, float value)
        {
            if(PrefsImpl == null)
                return;
            
            PrefsImpl.SetFloat(key, value);
        }

        public void SetString(string key, string value)
        {
            if(PrefsImpl == null)
                return;

            PrefsImpl.SetString(key, value);
        }

        public void SetDateTime(string key, DateTime? value)
        {
            if (PrefsImpl == null)
                return;

            PrefsImpl.SetDateTime(key, value);
        }

        public void SetHashtable(string key, Hashtable value)
        {
            if(PrefsImpl == null)
                return;

            PrefsImpl.SetHashtable(key, value);
        }

        public void SetArrayList(string key, ArrayList value)
        {
            if(PrefsImpl == null)
                return;

            PrefsImpl.SetArrayList(key, value);
        }
        #endregion

        public void DeleteKey(string key)
        {
            if(PrefsImpl == null)
                return;
            
            PrefsImpl.DeleteKey(key);
        }

        /// <summary>
        /// The order matters. Backup must copy the permanent keys before the backend is wiped, and
        /// Restore writes them back afterwards. The application-prefixed keys and every other key
        /// are lost. ApplicationReset then stamps the reset time and raises the reset count, which
        /// survives because it is a permanent key itself. Without PermanentPreferences, which only
        /// the two-argument Instantiate sets, the wipe keeps nothing.
        /// </summary>
        public void DeleteAll()
        {
            if(PermanentPreferences != null) 
            {
                PermanentPreferences.Backup();
            }

            if(PrefsImpl != null)
                PrefsImpl.DeleteAll();

            if(PermanentPreferences != null) 
            {
                PermanentPreferences.Restore();
                PermanentPreferences.ApplicationReset();
            }
        }

        /// <summary>
        /// Writes player preferences to disk.
        /// </summary>
        public void Save()
        {
            if(PrefsImpl == null)
                return;

            PrefsImpl.Save();
        }

        /// <summary>
        /// Closes the backend and drops it. Nothing here reopens it, so later calls on this object
        /// fall back to defaults until Instantiate makes a new instance.
        /// </summary>
        public void Close()
        {
            if (PrefsImpl != null)
                PrefsImpl.Close();

            PrefsImpl = null;
        }

        /// <summary>
        /// Null until Instantiate runs; each Instantiate call replaces it with a new object.
        /// </summary>
        public static Preferences Instance
        {
            get
            {
                return _instance;
            }

            private set
            {
                _instance = value;
            }
        }

        StoragePath StoragePath { get; set; }

        /// <summary>
        /// Marked obsolete with the error flag, so any call fails to compile. It also leaves both
        /// history records null.
        /// </summary>
        [Obsolete ("please use Preferences.Instantiate(StoragePath, ApplicationDetails);", true)]
        public static Preferences Instantiate(StoragePath storagePath) 
        {
            Preferences.Instance = new Preferences();
            Preferences.Instance.StoragePath = storagePath;
            return Preferences.Instance;
        }

        /// <summary>
        /// Instance is assigned first because the two record constructors are given Instance as the
        /// store they write through.
        /// </summary>
        public static Preferences Instantiate(StoragePath storagePath, ApplicationDetails appDetails) 
        {
            Preferences.Instance = new Preferences();
            Preferences.Instance.StoragePath = storagePath;
            Preferences.Instance.PermanentPreferences = new PermanentInternalPreferences(Instance, appDetails);
            Preferences.Instance.ApplicationPreferences = new ApplicationInternalPreferences(Instance, appDetails);

            // Permanent bookkeeping runs before the possible wipe, so this launch is counted in
            // the permanent record, which DeleteAll then carries across.
            Preferences.Instance.PermanentPreferences.RunAtLaunch();

            // When the secure document path was missing at start, stored preferences are
            // discarded. DeleteAll keeps the permanent record and raises its reset count.
            if(Instance.StoragePath.IsSecureDocumentPathMissingAtStart) 
            {
                Instance.DeleteAll();
            }

            // Runs after any wipe. After a reset the application record and the unprefixed legacy
            // key are gone, so this launch is treated as a new install and LaunchCount becomes 1.
            Preferences.Instance.ApplicationPreferences.RunAtLaunch();

            return Preferences.Instance;
        }

    }

    /// <summary>
    /// Tracks first install, latest install, launch count and last cloud backup under one key
    /// prefix in the shared Preferences. It can back up and restore exactly the keys it defines.
    /// </summary>
    public class ApplicationInternalPreferences
    {
        #region ApplicationVersion Subset

        /// <summary>
        /// Each key is stored joined to preferenceKeyPrefix, e.g. "application:launch_count" or
        /// "permanent:launch_count", so the two record classes never share a key.
        /// </summary>
        const string PrefKeyFirstInstalledDateTime = "first_install_datetime";
        const string PrefKeyFirstInstalledApplicationVersion = "first_install_app_version";
        const string PrefKeyFirstInstalledBuildVersion = "first_install_build_version";
        const string PrefKeyFirstInstalledBundleVersionCode = "first_install_bundle_version_code";

        const string PrefKeyLastInstalledDateTime = "last_install_datetime";
        const string PrefKeyLastInstalledApplicationVersion = "last_install_app_version";
        const string PrefKeyLastInstalledBuildVersion = "last_install_build_version";
        const string PrefKeyLastInstalledBundleVersionCode = "last_install_bundle_version_code";

        const string PrefKeyLastLaunchDateTime = "last_launch_datetime";
        const string PrefKeyLaunchCount = "launch_count";

        const string PrefKeyLastCloudBackupDateTime = "last_cloud_backup_datetime";

        /// <summary>
        /// Legacy使用到的 bus Key
        /// /// </summary>
        const string PrefKeyBusLastAppVersion = "bus_last_app_version";



        /// <summary>
        /// The public constructor fixes the prefix to "application:".
        /// </summary>
        public ApplicationInternalPreferences(Preferences preference, ApplicationDetails appDetails) : this(preference, appDetails, "application:") 
        {

        }

        protected string preferenceKeyPrefix = string.Empty;

        /// <summary>
        /// A null prefix becomes empty, which would store the keys unprefixed.
        /// </summary>
        protected ApplicationInternalPreferences(Preferences preference, ApplicationDetails appDetails, string preferenceKeyPrefix = null) 
        {
            this.preferences = preference;
            this.appDetails = appDetails;
            this.preferenceKeyPrefix = preferenceKeyPrefix != null ? preferenceKeyPrefix : string.Empty;
        }

        /// <summary>
        /// Builds a new dictionary on every read. It maps each full prefixed key to the type stored
        /// under it, and Backup and Restore use that type to pick the getter and setter. Subclasses
        /// add to the returned dictionary, and Add throws on a repeated key, so added keys must be
        /// new.
        /// </summary>
        public virtual System.Collections.Generic.Dictionary<string, System.Type> DefinedPreferenceKeys {
            get {
                var container = new System.Collections.Generic.Dictionary<string, System.Type>();
                container.Add(preferenceKeyPrefix + PrefKeyFirstInstalledDateTime, typeof(DateTime?));
                container.Add(preferenceKeyPrefix + PrefKeyFirstInstalledApplicationVersion, typeof(string));
                container.Add(preferenceKeyPrefix + PrefKeyFirstInstalledBuildVersion, typeof(string));
                container.Add(preferenceKeyPrefix + PrefKeyFirstInstalledBundleVersionCode, typeof(int));
                container.Add(preferenceKeyPrefix + PrefKeyLastInstalledDateTime, typeof(DateTime?));
                container.Add(preferenceKeyPrefix + PrefKeyLastInstalledApplicationVersion, typeof(string));
                container.Add(preferenceKeyPrefix + PrefKeyLastInstalledBuildVersion, typeof(string));
                container.Add(preferenceKeyPrefix + PrefKeyLastInstalledBundleVersionCode, typeof(int));
                container.Add(preferenceKeyPrefix + PrefKeyLastLaunchDateTime, typeof(DateTime?));
                container.Add(preferenceKeyPrefix + PrefKeyLaunchCount, typeof(int));
                container.Add(preferenceKeyPrefix + PrefKeyLastCloudBackupDateTime, typeof(DateTime?));
                return container;
            }
        }

        protected ApplicationDetails appDetails { get; set; }

        protected Preferences preferences { get; set; }

        // First install details, written only once
        public DateTime? FirstInstalledDateTime {
            // Read straight from the store with no cache. It is written only by RunAtLaunch on the
            // first counted launch or by the legacy migration.
            get {
                return preferences.GetDateTime(preferenceKeyPrefix + PrefKeyFirstInstalledDateTime);
            }
            private set {
                preferences.SetDateTime(preferenceKeyPrefix + PrefKeyFirstInstalledDateTime, value);
            }
        }

        public string FirstInstalledApplicationVersion {
            get {
                return preferences.GetString(preferenceKeyPrefix + PrefKeyFirstInstalledApplicationVersion);
            }
            private set {
                preferences.SetString(preferenceKeyPrefix + PrefKeyFirstInstalledApplicationVersion, value);
            }
        }

        public string FirstInstalledBuildVersion {
            get {
                return preferences.GetString(preferenceKeyPrefix + PrefKeyFirstInstalledBuildVersion);
            }
            private set {
                preferences.SetString(preferenceKeyPrefix + PrefKeyFirstInstalledBuildVersion, value);
            }
        }

        public int FirstInstalledBundleVersionCode {
            get {
                return preferences.GetInt(preferenceKeyPrefix + PrefKeyFirstInstalledBundleVersionCode);
            }
            private set {
                preferences.SetInt(preferenceKeyPrefix + PrefKeyFirstInstalledBundleVersionCode, value);
            }
        }

        /// <summary>
        /// Cache for LastInstalledDateTime. The getter loads the stored value once and keeps it,
        /// while the setter writes only the store. After the first read, this object keeps
        /// returning the value it loaded. A null result is read again on each access.
        /// </summary>
        DateTime? _LastInstalledDateTime;
        public DateTime? LastInstalledDateTime {
            get {
                if(_LastInstalledDateTime == null) {
                    _LastInstalledDateTime = preferences.GetDateTime(preferenceKeyPrefix + PrefKeyLastInstalledDateTime);
                }

                return _LastInstalledDateTime;
            }
            private set {
                preferences.SetDateTime(preferenceKeyPrefix + PrefKeyLastInstalledDateTime, value);
            }
        }

        /// <summary>
        /// Uses the same load-once cache. An absent key reads as an empty string, which is cached;
        /// only null causes another read.
        /// </summary>
        string _LastInstalledApplicationVersion;
        public string LastInstalledApplicationVersion {
            get {
                if(_LastInstalledApplicationVersion == null) {
                    _LastInstalledApplicationVersion = preferences.GetString(preferenceKeyPrefix + PrefKeyLastInstalledApplicationVersion);
                }

                return _LastInstalledApplicationVersion;
            }
            private set {
                preferences.SetString(preferenceKeyPrefix + PrefKeyLastInstalledApplicationVersion, value);
            }
        }

        string _LastInstalledBuildVersion;
        public string LastInstalledBuildVersion {
            get {
                if(_LastInstalledBuildVersion == null) {
                    _LastInstalledBuildVersion = preferences.GetString(preferenceKeyPrefix + PrefKeyLastInstalledBuildVersion);
                }

                return _LastInstalledBuildVersion;
            }
            private set {
                preferences.SetString(preferenceKeyPrefix + PrefKeyLastInstalledBuildVersion, value);
            }
        }

        /// <summary>
        /// Uses 0 to mean not loaded, so a stored 0 is read from the store again on every access.
        /// </summary>
        int _LastInstalledBundleVersionCode;
        public int LastInstalledBundleVersionCode {
            get {
                if(_LastInstalledBundleVersionCode == 0) {
                    _LastInstalledBundleVersionCode = preferences.GetInt(preferenceKeyPrefix + PrefKeyLastInstalledBundleVersionCode);
                }

                return _LastInstalledBundleVersionCode;
            }
            private set {
                preferences.SetInt(preferenceKeyPrefix + PrefKeyLastInstalledBundleVersionCode, value);
            }
        }

        DateTime? _LastLaunchDateTime;
        public DateTime? LastLaunchDateTime {
            get {
                if(_LastLaunchDateTime == null) {
                    _LastLaunchDateTime = preferences.GetDateTime(preferenceKeyPrefix + PrefKeyLastLaunchDateTime);
                }

                return _LastLaunchDateTime;
            }
            private set {
                preferences.SetDateTime(preferenceKeyPrefix + PrefKeyLastLaunchDateTime, value);
            }
        }

        /// <summary>
        /// Not cached, so LaunchCount += 1 reads the stored count, adds one and writes it back.
        /// </summary>
        public int LaunchCount {
            get {
                return preferences.GetInt(preferenceKeyPrefix + PrefKeyLaunchCount);
            }
            private set {
                preferences.SetInt(preferenceKeyPrefix + PrefKeyLaunchCount, value);
            }
        }

        DateTime? _LastCloudBackupDateTime;
        public DateTime? LastCloudBackupDateTime {
            get {
                if(_LastCloudBackupDateTime == null) {
                    _LastCloudBackupDateTime = preferences.GetDateTime(preferenceKeyPrefix + PrefKeyLastCloudBackupDateTime);
                }

                return _LastCloudBackupDateTime;
            }
            // Unlike the other setters, this one is public and saves at once. It does not touch
            // the cache, so if a value was loaded earlier, reads on this object still return that
            // value.
            set {
                preferences.SetDateTime(preferenceKeyPrefix + PrefKeyLastCloudBackupDateTime, value);
                preferences.Save();
            }
        }
        /// <summary>
        /// Tells a backup time that was never recorded apart from one that was, which the
        /// null-returning getter cannot do.
        /// </summary>
        public bool IsLastCloudBackupPreferenceInited {
            get {
                return preferences.HasKey(preferenceKeyPrefix + PrefKeyLastCloudBackupDateTime);
            }
        }

        /// <summary>
        /// Called only when this record's launch count is 0. It looks for an unprefixed legacy key
        /// holding a version string. If the string is non-empty, the app is treated as launched
        /// before: LaunchCount becomes 1, RunAtLaunch raises it to 2, and the first-install block
        /// there is skipped, keeping the values set here. The first-install time recorded is the
        /// moment of migration.
        /// </summary>
        void TryMigrateFromPreviousVersions() {
            // migrate existing legacy game data
            if(preferences.HasKey(PrefKeyBusLastAppVersion)) {
                var pref_app_version = preferences.GetString(PrefKeyBusLastAppVersion, null);
                if(!string.IsNullOrEmpty(pref_app_version)) {
                    LaunchCount += 1; // as though we've launched before

                    this.FirstInstalledDateTime = DateTime.Now;

                    // Splits on '@' or '#', so "1.2.3@45#67" gives "1.2.3", "45" and "67". These
                    // become the app version, build version and bundle code. A value with no
                    // separator fills only the app version. int.Parse throws if the third piece is
                    // not a whole number, and nothing here catches it.
                    var the_version_s = pref_app_version.Split(new char[] {
                        '@', '#'
                    });
                    if(the_version_s.Length > 0) {
                        this.FirstInstalledApplicationVersion = the_version_s[0];
                    }

                    if(the_version_s.Length > 1) {
                        this.FirstInstalledBuildVersion = the_version_s[1];
                    }

                    if(the_version_s.Length > 2) {
                        this.FirstInstalledBundleVersionCode = int.Parse(the_version_s[2]);
                    }
                }//if(!string.IsNullOrEmpty(pref_app_version))
            }
        }

        /// <summary>
        /// Updates launch bookkeeping once per launch and saves. On a clean store, LaunchCount is 0
        /// and there is no legacy key, so the count becomes 1 and the first-install fields and both
        /// flags are set. The stored last-install version is empty and its bundle code is 0, which
        /// differ from any real version, so the last-install fields are written too.
        /// </summary>
        public void RunAtLaunch() {
            // check if its the first time
            if(this.LaunchCount == 0) {
                TryMigrateFromPreviousVersions();
            }

            // One timestamp is used for every date written during this launch.
            var now_dt = DateTime.Now;
            this.LaunchCount += 1;

            // let's see if app was updated or install
            if(this.LaunchCount == 1) {
                this.FirstInstalledDateTime = now_dt;
                this.FirstInstalledApplicationVersion = appDetails.ApplicationVersion;
                this.FirstInstalledBuildVersion = appDetails.BuildVersion;
                this.FirstInstalledBundleVersionCode = appDetails.BundleVersionCode;

                this.IsAppVersionChanged = true;
                this.IsNewlyInstalled = true;
            }

            // load the previous install date before it gets overwritten
            var last_install_dt = this.LastInstalledDateTime;

            // Compares against the cached last-install values. A change in build version alone,
            // with the same app version and bundle code, does not count as an update and does not
            // rewrite the stored build version.
            if(this.LastInstalledApplicationVersion != appDetails.ApplicationVersion || this.LastInstalledBundleVersionCode != appDetails.BundleVersionCode) {
                this.LastInstalledDateTime = now_dt;
                this.LastInstalledApplicationVersion = appDetails.ApplicationVersion;
                this.LastInstalledBuildVersion = appDetails.BuildVersion;
                this.LastInstalledBundleVersionCode = appDetails.BundleVersionCode;

                this.IsAppVersionChanged = true;
            }

            this.LastLaunchDateTime = now_dt; // since this is the last time, save it as the last

            preferences.Save();
        }

        /// <summary>
        /// Set only inside RunAtLaunch and never stored. Both flags are false before it runs and
        /// stay false on launches where the version is unchanged.
        /// </summary>
        public bool IsAppVersionChanged { get; private set; }

        public bool IsNewlyInstalled { get; private set; }

        #endregion // ApplicationVersion Subset

        #region Backup and Restore

        /// <summary>
        /// Copies every defined key that exists into a snapshot, keeps it for Restore and also
        /// returns it. DateTime keys are read with GetString, so their stored text is kept as it is
        /// and can be written back with SetString without parsing. Missing keys are skipped so
        /// Restore will not create them. Calling Backup again replaces the earlier snapshot.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, object> Backup() {
            backupData = new System.Collections.Generic.Dictionary<string, object>();

            foreach(var key_type in DefinedPreferenceKeys) {
                var key = key_type.Key;
                if(!preferences.HasKey(key)) {
                    continue;
                }

                if(key_type.Value == typeof(DateTime?)) {
                    backupData[key] = preferences.GetString(key);
                } else if(key_type.Value == typeof(string)) {
                    backupData[key] = preferences.GetString(key);
                } else if(key_type.Value == typeof(int)) {
                    backupData[key] = preferences.GetInt(key);
                } else if(key_type.Value == typeof(float)) {
                    backupData[key] = preferences.GetFloat(key);
                }
            }

            return backupData;
        }

        /// <summary>
        /// Writes back the last snapshot and then discards it, so a second Restore without a new
        /// Backup does nothing. Keys present now but absent at backup time are left untouched.
        /// </summary>
        public void Restore() {
            if(backupData != null) {
                foreach(var key_type in DefinedPreferenceKeys) {
                    var key = key_type.Key;
                    if(!backupData.ContainsKey(key)) {
                        continue;
                    }

                    if(key_type.Value == typeof(DateTime?)) {
                        preferences.SetString(key, backupData[key] as string);
                    } else if(key_type.Value == typeof(string)) {
                        preferences.SetString(key, backupData[key] as string);
                    } else if(key_type.Value == typeof(int)) {
                        // Unboxes with the exact type Backup stored for this key type.
                        preferences.SetInt(key, (int) (backupData[key]));
                    } else if(key_type.Value == typeof(float)) {
                        preferences.SetFloat(key, (float) (backupData[key]));
                    }
                }

                backupData = null;
            }
        }

        /// <summary>
        /// Pending snapshot from Backup; it is null when none is waiting.
        /// </summary>
        System.Collections.Generic.Dictionary<string, object> backupData;

        #endregion
    }

    /// <summary>
    /// Keeps the same history record under "permanent:" and adds the reset time and count.
    /// Preferences.DeleteAll backs it up and restores it around a wipe, so these values outlive
    /// resets.
    /// </summary>
    public class PermanentInternalPreferences : ApplicationInternalPreferences
    {
        #region ApplicationVersion Subset

        const string PrefKeyLastResetDateTime = "last_reset_datetime";
        const string PrefKeyResetCount = "reset_count";



        public PermanentInternalPreferences(Preferences preference, ApplicationDetails appDetails) : base(preference, appDetails, "permanent:") 
        {

        }

        /// <summary>
        /// Extends the base key map so Backup and Restore also carry the two reset keys across a
        /// wipe.
        /// </summary>
        public override System.Collections.Generic.Dictionary<string, System.Type> DefinedPreferenceKeys {
            get {
                var container = base.DefinedPreferenceKeys;
                container.Add(preferenceKeyPrefix + PrefKeyLastResetDateTime, typeof(DateTime?));
                container.Add(preferenceKeyPrefix + PrefKeyResetCount, typeof(int));
                return container;
            }
        }

        /// <summary>
        /// Same load-once cache as the base class fields: the setter does not refresh it.
        /// </summary>
        DateTime? _LastResetDateTime;
        public DateTime? LastResetDateTime {
            get {
                if(_LastResetDateTime == null) {
                    _LastResetDateTime = preferences.GetDateTime(preferenceKeyPrefix + PrefKeyLastResetDateTime);
                }

                return _LastResetDateTime;
            }
            private set {
                preferences.SetDateTime(preferenceKeyPrefix + PrefKeyLastResetDateTime, value);
            }
        }

        public int ResetCount {
            get {
                return preferences.GetInt(preferenceKeyPrefix + PrefKeyResetCount);
            }
            private set {
                preferences.SetInt(preferenceKeyPrefix + PrefKeyResetCount, value);
            }
        }

        /// <summary>
        /// Called by Preferences.DeleteAll after Restore. The increment reads the restored count,
        /// so resets add up across wipes, e.g. 2 becomes 3. Saves at once.
        /// </summary>
        public void ApplicationReset() {
            this.LastResetDateTime = DateTime.Now;
            this.ResetCount += 1;
            preferences.Save();
        }

        #endregion // ApplicationVersion Subset
    }
}//namespace EvdaFen.IO
