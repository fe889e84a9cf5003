using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace TelnoFen.Infrastructure
{
    /// <summary>
    /// Finds prefabs by name through Resources (the file Name.prefab) and instantiates them. Load
    /// brings in a holder's prefabs at once, once per state; a prefab outside every loaded holder
    /// is loaded on first use, so a name resolves whichever holders are loaded.
    /// </summary>
    public class PrefabsManager : Singleton
    {
        private readonly HashSet<PrefabHolders> holders_ = new HashSet<PrefabHolders>();
        private readonly Dictionary<string, GameObject> prefabs_ = new Dictionary<string, GameObject>();

        /// <summary>
        /// Loads the prefabs named in the holder's list (Resources/Holder.txt, one name a line); a
        /// holder without a list adds nothing. A second Load of the same holder does nothing.
        /// </summary>
        public void Load(PrefabHolders holder)
        {
            if (!holders_.Add(holder))
            {
                return;
            }
            TextAsset list = Resources.Load<TextAsset>(holder.ToString());
            if (list == null)
            {
                return;
            }
            foreach (string line in list.text.Split('\n'))
            {
                if (line.Trim().Length > 0)
                {
                    Find(line.Trim());
                }
            }
            Log.Info("PrefabsManager: {0} loaded", holder);
        }

        public GameObject GetPrefab(PrefabNames name)
        {
            return Find(name.ToString());
        }

        public T Instantiate<T>(PrefabNames name) where T : Component
        {
            return Create<T>(name.ToString(), null);
        }

        public T InstantiateNGUI<T>(PrefabNamesNGUI name) where T : Component
        {
            return Create<T>(name.ToString(), null);
        }

        public T InstantiateNGUIIn<T>(PrefabNamesNGUI name, GameObject parent) where T : Component
        {
            return Create<T>(name.ToString(), parent);
        }

        /// <summary>
        /// As InstantiateNGUIIn, and the first label of the new object shows the text.
        /// </summary>
        public T InstantiateNGUIInAndSetUIText<T>(PrefabNamesNGUI name, GameObject parent, string text) where T : Component
        {
            T instance = InstantiateNGUIIn<T>(name, parent);
            instance.GetComponentInChildren<UILabel>(true).text = text;
            return instance;
        }

        private GameObject Find(string name)
        {
            GameObject prefab;
            if (!prefabs_.TryGetValue(name, out prefab))
            {
                prefab = Resources.Load<GameObject>(name);
                if (prefab == null)
                {
                    throw new FileNotFoundException("No prefab " + name + " in Resources");
                }
                prefabs_[name] = prefab;
            }
            return prefab;
        }

        /// <summary>
        /// A copy of the prefab named as the prefab, made in the scene and then put under the
        /// parent with the parent's layer, so it has woken up even under a hidden parent. Returns
        /// the copy's component T (Transform for the object itself).
        /// </summary>
        private T Create<T>(string name, GameObject parent) where T : Component
        {
            GameObject instance = Object.Instantiate(Find(name));
            instance.name = name;
            if (parent != null)
            {
                instance.transform.SetParent(parent.transform, false);
                instance.layer = parent.layer;
            }
            return instance.GetComponent<T>();
        }
    }
}
