using System.IO;
using Interlace.Amf;
using UnityEngine;

namespace TelnoFen.Infrastructure.FileSystem
{
    /// <summary>
    /// What a load task delivers: the bytes and, as the file type asks, their text, AMF array or
    /// asset bundle. Empty until its task has completed, and after a failed load.
    /// </summary>
    public class FileHolder
    {
        public LoadFileTask fileGetter;
        public byte[] loadedBytes;
        public string loadedText;
        public AmfArray loadedAmfArray;
        public AssetBundle loadedAssetBundle;

        /// <summary>
        /// A copy of the bundle's GameObject named as the file, e.g. "island_1" of ".../island_1.bundle".
        /// </summary>
        public Object Instantiate()
        {
            string name = Path.GetFileNameWithoutExtension(fileGetter.Address);
            return Object.Instantiate(loadedAssetBundle.LoadAsset<GameObject>(name));
        }

        /// <summary>
        /// Stops a load still running and drops what was loaded, unloading the bundle with its assets.
        /// </summary>
        public void Dispose()
        {
            if (fileGetter != null)
                fileGetter.Dispose();
            if (loadedAssetBundle != null)
                loadedAssetBundle.Unload(true);
            loadedBytes = null;
            loadedText = null;
            loadedAmfArray = null;
            loadedAssetBundle = null;
        }
    }
}
