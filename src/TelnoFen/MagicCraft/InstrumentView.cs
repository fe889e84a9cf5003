/*
 * Wraps the loading of a tool model. The constructor creates an empty View, starts a bundle load
 * and queues AttachModel, which instantiates the bundle's object under View. Dispose destroys View
 * and releases the bundle holder. AttachModel checks both, so a view disposed before the queued
 * step runs attaches nothing.
 */
using System;
using SpawnerInstrument;
using TelnoFen.Infrastructure;
using TelnoFen.Infrastructure.FileSystem;
using TelnoFen.MagicCraft.Content;
using UnityEngine;

namespace TelnoFen.MagicCraft
{
    /// <summary>
    /// A tool's 3D model: View exists at once, and the model from the artikul model's bundle
    /// appears under it once loaded (on the weapon layer when held in the hand).
    /// </summary>
    public class InstrumentView : IDisposable
    {
        private readonly bool hand_;
        private FileHolder holder_;

        public GameObject View { get; private set; }

        public InstrumentView(int modelId, bool hand)
        {
            hand_ = hand;
            View = new GameObject("Instrument:" + modelId);
            ArtikulModelsEntries model;
            if (!ContentMap.ArtikulModels.TryGetValue(modelId, out model))
            {
                // View stays an empty object and holder_ stays null, so nothing is queued and
                // Dispose only destroys View.
                Log.Warning("InstrumentView: no artikul model {0}", modelId);
                return;
            }
            holder_ = SingletonManager.Get<FilesManager>().AddLoadBundleTask(model.GetFullBundlePath(), null, true, true);
            // If the bundle is still not loaded when this queued step runs, AttachModel returns
            // and the view stays empty.
            SingletonManager.Get<QueueManager>().AddTask(AttachModel);
        }

        private void AttachModel()
        {
            if (View == null || holder_ == null || holder_.loadedAssetBundle == null)
                return;
            try
            {
                var model = (GameObject)holder_.Instantiate();
                model.transform.SetParent(View.transform, false);
                if (hand_)
                {
                    // Includes the model root itself and its inactive children, so every part
                    // moves to the weapon layer.
                    foreach (Transform part in model.GetComponentsInChildren<Transform>(true))
                        part.gameObject.layer = GameConstants.WEAPON_LAYER;
                }
            }
            catch (Exception e)
            {
                // A failed instantiate or cast is only logged; View stays without a model.
                Log.Warning("InstrumentView: {0} has no model: {1}", holder_.fileGetter.Address, e.Message);
            }
        }

        public void Dispose()
        {
            UnityEngine.Object.Destroy(View);
            View = null;
            if (holder_ != null)
                holder_.Dispose();
            holder_ = null;
        }
    }
}
