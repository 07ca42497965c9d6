/*
 * Serializable base for per-platform identifying strings; every field defaults to empty rather
 * than null.
 */
using System;
using UnityEngine;


namespace EvdaFen
{
    [Serializable]
    public abstract class PlatformInfo
    {
        public string DisplayName = string.Empty;
        public string ApplicationName = string.Empty;
        public string AppId = string.Empty;
        public string FolderName = string.Empty;
        public string NotificationSenderId = string.Empty;
    }
}
