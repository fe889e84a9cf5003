using System;
using System.Collections.Generic;
using TelnoFen.Infrastructure;
using TelnoFen.Infrastructure.FileSystem;
using TelnoFen.MagicCraft.Content;
using UnityEngine;

namespace TelnoFen.ShapeEngine
{
    /// <summary>
    /// The objects placed on the island (island_objects of a private island's template,
    /// common_island_objects of a common one): each is its object model's bundle, instantiated
    /// at the row's pos and rotation ("x,y,z") as a Shape. ShapeClicked reports a click on one.
    /// </summary>
    public class ShapeManager : Singleton
    {
        public readonly List<Shape> Shapes = new List<Shape>();

        public event EventHandler<ShapeEventArgs> ShapeClicked;

        private FilesManager filesManager_;
        private QueueManager queueManager_;

        public override void Init()
        {
            SingletonManager.Get(out filesManager_);
            SingletonManager.Get(out queueManager_);
        }

        /// <summary>
        /// Queues the loads of the island's objects; each shape appears once its bundle is in.
        /// </summary>
        public void LoadShapes(Island island)
        {
            if (island.IsPrivateIsland)
            {
                foreach (IslandObjectsEntries entry in ContentMap.IslandObjects.Values)
                    if (entry.template_id == island.islandsEntry.id)
                        Load(entry.object_model_id, entry.pos, entry.rotation, shape => shape.SetId(entry));
            }
            else if (island.IsPVPIsland)
            {
                foreach (CommonIslandObjectsEntries entry in ContentMap.CommonIslandObjects.Values)
                    if (entry.island_id == island.commonIslandsEntry.id)
                        Load(entry.object_model_id, entry.pos, entry.rotation, shape => shape.SetId(entry));
            }
        }

        /// <summary>
        /// The first shape whose bounds hold the point, or null.
        /// </summary>
        public Shape GetShape(Vector3 point)
        {
            foreach (Shape shape in Shapes)
                if (shape != null && shape.CheckCollision(point))
                    return shape;
            return null;
        }

        public void ReportClick(Shape shape, Vector2 point)
        {
            Log.Info("Clicked {0}", shape);
            if (ShapeClicked != null)
                ShapeClicked(this, new ShapeEventArgs(shape, point));
        }

        public override void Dispose()
        {
            foreach (Shape shape in Shapes)
                if (shape != null && shape.fileHolder != null)
                    shape.fileHolder.Dispose();
            Shapes.Clear();
        }

        private void Load(int modelId, string pos, string rotation, Action<Shape> setId)
        {
            ObjectModelsEntries model;
            if (!ContentMap.ObjectModels.TryGetValue(modelId, out model))
            {
                Log.Warning("ShapeManager: no object model {0}", modelId);
                return;
            }
            FileHolder holder = filesManager_.AddLoadBundleTask(model.GetFullBundlePath(), null, true);
            queueManager_.AddTask(() => Place(holder, model, ParseVector(pos), ParseVector(rotation), setId));
        }

        private void Place(FileHolder holder, ObjectModelsEntries model, Vector3 position, Vector3 rotation, Action<Shape> setId)
        {
            GameObject go = holder.loadedAssetBundle != null ? holder.Instantiate() as GameObject : null;
            if (go == null)
            {
                Log.Warning("ShapeManager: object model {0} not loaded", model.bundle);
                return;
            }
            go.transform.position = position;
            go.transform.rotation = Quaternion.Euler(rotation);
            Shape shape = go.AddComponent<Shape>();
            setId(shape);
            shape.typeId = model.type_id;
            shape.fileHolder = holder;
            shape.SetName(model.title);
            shape.UpdateColliders();
            Shapes.Add(shape);
        }

        /// <summary>
        /// A content table's "x,y,z"; a missing or unreadable part is 0.
        /// </summary>
        public static Vector3 ParseVector(string text)
        {
            float[] v = new float[3];
            string[] parts = (text ?? string.Empty).Split(',');
            for (int i = 0; i < 3 && i < parts.Length; i++)
                float.TryParse(parts[i], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out v[i]);
            return new Vector3(v[0], v[1], v[2]);
        }
    }
}
