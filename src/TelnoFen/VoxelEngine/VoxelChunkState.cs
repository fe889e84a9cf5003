/*
 * Defines chunk states as integer flags, each a distinct power of two, so a chunk's single state
 * can be compared exactly or tested against combined masks. The numeric order also matters:
 * VoxelChunk.Interactable uses State >= IsInteractive, and the debug cube hides from Rendered
 * upward. ToString names only the single flags.
 */
using System.Linq;
using UnityEngine;

namespace TelnoFen.VoxelEngine
{
    public class VoxelChunkState
    {
        /// <summary>
        /// This chunk has just been created 
        /// </summary>
        public const int Null = 1;
        /// <summary>
        /// Chunk in the queue to be loaded
        /// </summary>
        public const int ReadyToLoad = 2;
        /// <summary>
        /// Chunk in the processe of loading (from file) -> transits to Loaded
        /// </summary>
        public const int Loading = 4;
        /// <summary>
        /// Chunk is loaded -> unloads to ReadyToLoad
        /// </summary>
        public const int Loaded = 8;

        /// <summary>
        /// From here the values double step by step through the logic, light finding, light
        /// spreading and rendering stages; InQueue gathers the ReadyTo flags and IsInProcess the
        /// in-progress ones.
        /// </summary>
        public const int ReadyToApplyLogic = 16;

        public const int ApplyingLogic = 32;

        public const int LogicApplied = 64;

        public const int ReadyToFindLight = 128;

        public const int FindingLight = 256;

        public const int LightFound = 512;

        public const int ReadyToSpreadLight = 1024;

        public const int SpreadingLight = 2048;

        public const int LightSpread= 4096;

        public const int ReadyToRender = 8192;

        public const int Rendering = 16384;

        public const int ReadyToFlushMesh = 32768;

        public const int Rendered = 65536;

        public const int ReadyToClear = 131072;

        public const int ReadyToUpdate = 262144;

        public const int ReadyToGenerate = 524288;

        public const int Generate = 1048576;

        /// <summary>
        /// mouse checks chunk only when this flag is set
        /// </summary>
        public const int IsInteractive = Rendered;

   

        /// <summary>
        /// Starts from int.MaxValue, which keeps the sign bit clear, and removes Null: 0x7FFFFFFE.
        /// </summary>
        public const int NotNull = int.MaxValue & ~Null;

        public const int NotVisibleAndIdle = LightSpread | Loaded;

        /// <summary>
        /// Every positive flag except the three states before loading completes.
        /// </summary>
        public const int IsLoaded = int.MaxValue & ~(Null | ReadyToLoad | Loading);

        /// <summary>
        /// Its value is 42130; such a mask is meant for Is(mask, true), not for exact comparison.
        /// </summary>
        public const int InQueue = ReadyToRender | ReadyToFlushMesh | ReadyToApplyLogic | ReadyToFindLight | ReadyToSpreadLight | ReadyToLoad;

        public const int IsInProcess = Rendering | FindingLight | ApplyingLogic | SpreadingLight | Loading;

        public const int IsIdle = LogicApplied | LightFound | LightSpread | Loaded;

        /// <summary>
        /// Excludes Null, Rendered and ReadyToUpdate; every other positive flag passes.
        /// </summary>
        public const int IsAbleToDispose = int.MaxValue & ~(Null | Rendered | ReadyToUpdate);

        public VoxelChunkState()
        {
        }

        /// <summary>
        /// Matches only single flags; a combined mask such as InQueue returns "undefined(42130)".
        /// </summary>
        public static string ToString(int state)
        {
            switch (state)
            {
                case Null:
                   return "Null";
                     
                case ReadyToLoad:
                    return "ReadyToLoad";

                case Loading:
                    return "Loading";
                    
                case Loaded:
                    return "Loaded";
                    
                case ReadyToApplyLogic:
                    return "ReadyToApplyLogic";
                    
                case ApplyingLogic:
                    return "ApplyingLogic";
                    
                case LogicApplied:
                    return "LogicApplied";

                case ReadyToFindLight:
                    return "ReadyToFindLight";
                    
                case FindingLight:
                    return "FindingLight";
                    
                case LightFound:
                    return "LightFound";
                    
                case ReadyToSpreadLight:
                    return "ReadyToSpreadLight";
                    
                case SpreadingLight:
                    return "SpreadingLight";
                    
                case LightSpread:
                    return "LightSpread";
                    
                case ReadyToRender:
                    return "ReadyToRender";
                    
                case Rendering:
                    return "Rendering";
                    
                case ReadyToFlushMesh:
                    return "ReadyToFlushMesh";
                    
                case ReadyToClear:
                    return "ReadyToClear";
                    
                case Rendered:
                    return "Rendered";
                    
                case ReadyToUpdate:
                    return "ReadyToUpdate";

                case ReadyToGenerate:
                    return "ReadyToGenerate";

                case Generate:
                    return "Generate";
            }
            return string.Format("undefined({0})", state);
        }
    }
}
