/*
 * Class attribute that carries a URL string for a Unity view; only one may be applied per class.
 */
using System;

namespace Cirrious.MvvmCross.Unity.Views
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class MvxUnityViewAttribute : Attribute
    {
        public MvxUnityViewAttribute(string url, string url2)
        {
            Url = url2;
        }

        public MvxUnityViewAttribute(string url)
        {
            Url = url;
        }

        public string Url { get; private set; }
    }
}
