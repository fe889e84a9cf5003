/*
 * Marks a scene object as a shape with an id and a source. The source is a local map by default,
 * or a private or common island once the matching SetId overload stores an entry. UpdateColliders
 * caches the child colliders once, CheckCollision tests a point against their bounds, and ToString
 * reports name, id and source.
 */
using TelnoFen.Infrastructure.FileSystem;
using TelnoFen.MagicCraft.Content;
using System;
using UnityEngine;

namespace TelnoFen.ShapeEngine
{
    public class Shape : MonoBehaviour
    {
        public int id;
        public int typeId;

        public FileHolder fileHolder;

        private Collider[] colliders;

        public IslandObjectsEntries islandObjectEntry
        {
            get; private set;
        }

        public CommonIslandObjectsEntries commonIslandObjectEntry
        {
            get; private set;
        }

        public bool IsPrivateIsland
        {
            get; private set;
        }

        public bool IsCommonIsland
        {
            get; private set;
        }

        public bool IsLocalIsland
        {
            get; private set;
        }

        /// <summary>
        /// Every shape starts as local. Only the entry overloads of SetId clear IsLocalIsland,
        /// while SetId(int) changes the id alone.
        /// </summary>
        public Shape()
        {
            IsPrivateIsland = false;
            IsCommonIsland = false;
            IsLocalIsland = true;
        }

        public void SetId(int id)
        {
            this.id = id;
        }

        public void SetId(IslandObjectsEntries entry)
        {
            id = entry.id;
            islandObjectEntry = entry;

            IsPrivateIsland = true;
            IsLocalIsland = false;
        }

        public void SetId(CommonIslandObjectsEntries entry)
        {
            id = entry.id;
            commonIslandObjectEntry = entry;

            IsCommonIsland = true;
            IsLocalIsland = false;
        }

        public void SetName(string name)
        {
            // A component's name is its game object's, so the prefixed name is set last.
            this.name = name;
            // For example, SetName("tree") ends with both the component and the object named
            // "shape:tree".
            gameObject.name = "shape:" + name;
        }

        public void UpdateColliders()
        {
            if (colliders == null)
            {
                // Filled on the first call only. Later calls keep the cached array, and entries
                // for colliders destroyed since then compare equal to null and are skipped.
                colliders = gameObject.GetComponentsInChildren<Collider>();
            }
        }

        public bool CheckCollision(Vector3 point)
        {
            // Before UpdateColliders has run, every point misses.
            if (colliders != null)
            {
                for (int i = 0; i < colliders.Length; i++)
                {
                    if (colliders[i] != null)
                    {
                        // Tests world-space axis-aligned boxes, so a point in a box corner that
                        // lies outside a rotated or round collider still counts as a hit.
                        if (colliders[i].bounds.Contains(point))
                            return true;
                    }
                }
            }
            return false;
        }

        public override string ToString()
        {
            string source = string.Empty;

            if (islandObjectEntry != null)
            {
                source = "Private island";
            }
            else if (commonIslandObjectEntry != null)
            {
                source = "Multyplayer island";
            }
            else
            {
                source = "Local map";
            }

            // For example, a private island shape named "shape:tree" with id 5 prints "Shape
            // shape:tree: 5, Private island".
            return string.Format("Shape {0}: {1}, {2}", name, id, source);
        }
    }
}
