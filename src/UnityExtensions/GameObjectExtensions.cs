using UnityEngine;

namespace UnityExtensions
{
    public static class GameObjectExtensions
    {
        /// <summary> The first object named name below gameObject, at any depth; null when none. </summary>
        public static GameObject FindChild(this GameObject gameObject, string name)
        {
            foreach (Transform child in gameObject.transform)
            {
                if (child.name == name)
                    return child.gameObject;
                GameObject found = child.gameObject.FindChild(name);
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}
