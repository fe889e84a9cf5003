/*
 * Creates the high-level UNET NetworkManager from the "NetworkManager" prefab in Resources and
 * sets its address and port. Init must run before CurrentNetworkManager is used, and Dispose
 * destroys the created object before the base cleanup runs.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace TelnoFen.MagicCraft.Network
{
    public class HighLevelNetworkConductor : NetworkConductor
    {
        public MagicCraftNetworkManager CurrentNetworkManager
        {
            get; private set;
        }

        public HighLevelNetworkConductor()
        {
        }

        public override void Init()
        {
            base.Init();

            GameObject prefab = Resources.Load<GameObject>("NetworkManager");
            GameObject instance = GameObject.Instantiate(prefab);
            CurrentNetworkManager = instance.GetComponent<MagicCraftNetworkManager>();

            // GetInt returns 0 for a missing key, so the configured URL is the default and any
            // other stored value selects localhost.
            int mode = PlayerPrefs.GetInt("EditorLocalhostMode");
            CurrentNetworkManager.networkAddress = mode == 0 ? DataStorage.unetUrl : "localhost";
            CurrentNetworkManager.networkPort = DataStorage.unetPort;

            Log.Info("new NetworkManager {0}:{1}", CurrentNetworkManager.networkAddress, CurrentNetworkManager.networkPort);
        }

        public override void Dispose()
        {
            if (CurrentNetworkManager != null)
            {
                GameObject.Destroy(CurrentNetworkManager.gameObject);
            }

            base.Dispose();
        }
    }
}
