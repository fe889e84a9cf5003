using TelnoFen.VoxelEngine;
using TelnoFen.MagicCraft.GameStates;
using System;
using System.Collections.Generic;
using System.Threading;

namespace TelnoFen.VoxelEngine
{
    /// <summary>
    /// Base of a chunk pipeline stage: it holds chunks whose state matches currentChunkState, moves
    /// them to QueueChunkState on enqueue, runs a pooled task on each and can hand the finished
    /// chunk to nextQueue_.
    /// </summary>
    public abstract partial class VoxelEnviromentTaskQueue
    {
        #region Data
        /// <summary>
        /// Is this queue allow new task be added to this queue according to current task state only  
        /// </summary>
        public bool allowAutoAdd;

        /// <summary>
        /// Is this queue allow new task being consumed automatically be thread manager
        /// </summary>
        public bool allowAutoStart;

        /// <summary>
        /// Is this queue allow new task processed in background thread
        /// </summary>
        public bool allowBackground;

        /// <summary>
        /// To prevent task executing in this queue 
        /// </summary>
        public bool enabled;

        protected ThreadManager threadManager_;

        /// <summary>
        /// Current Chunk state - to check if chunk can be processed
        /// </summary>
        private int currentChunkState;

        /// <summary>
        /// Set current chunk to match the Queue state
        /// </summary>
        public int QueueChunkState { get; private set; }

        /// <summary>
        /// Is Chunk be visible when queue action took place ?
        /// </summary>
        private bool needToBeVisible_;

        /// <summary>
        /// Reference to Next queue for chain action queue
        /// </summary>
        private VoxelEnviromentTaskQueue nextQueue_;

        /// <summary>
        /// List of queued items to be consumed
        /// </summary>
        private List<VoxelQueueItem> queue_;
        #endregion
        /// <summary>
        /// Must return a task bound to the chunk; every task taken here is handed back through
        /// ReleaseTask on each exit path.
        /// </summary>
        protected abstract VoxelChunkTask GetTask(VoxelChunk chunk);
        protected abstract void ReleaseTask(VoxelChunkTask task);
        /// <summary>
        /// Queue_ is created only in SetUp, so Count, TryAdd and Sort fail until SetUp has run.
        /// </summary>
        public VoxelEnviromentTaskQueue()
        {
            enabled = true;
            SingletonManager.Get(out threadManager_);
            allowAutoStart = true;
            allowAutoAdd = true;
            allowBackground = true;
        }

        /// <summary>
        /// Get the number of tasks in queue 
        /// </summary>
        public int Count { get { return queue_.Count; } }

        /// <summary>
        /// Turns off auto chaining before clearing, so a task that completes later will not restart
        /// this queue or push into the old next queue.
        /// </summary>
        public void Dispose()
        {
            allowAutoStart = false;
            allowAutoAdd = false;
            nextQueue_ = null;
            lock (queue_)
            {
                queue_.Clear();
            }
        }
        /// <summary>
        /// Initialize the agent 
        /// </summary>
        /// <param name="checkCurrent">current validator</param>
        /// <param name="checkNext">next queue validator</param>
        /// <param name="needToBeVisible">Visibility of Chunk that would be queued</param>
        /// <param name="nextQueue">Next queue</param>
        public void SetUp(int checkCurrent, int checkNext, bool needToBeVisible,
                          VoxelEnviromentTaskQueue nextQueue)
        {
            // SetUp replaces the list, so calling it again drops all pending items without
            // resetting their chunk states.
            queue_ = new List<VoxelQueueItem>();
            currentChunkState = checkCurrent;
            QueueChunkState = checkNext;
            needToBeVisible_ = needToBeVisible;
            nextQueue_ = nextQueue;
        }
        /// <summary>
        /// Re-Arrange the order in Current Queue based on Clealiness with-respect-to Character
        /// </summary>
        public void Sort()
        {
           
            try
            {
                // Sort holds the same lock as TryAdd and Remove, so items cannot be added or
                // removed while the list is reordered.
                Monitor.Enter(queue_);
                if (queue_.Count > 1)
                {
                    // Sort current queue according to distance at between each chunks and the character
                    queue_.Sort(SortByDistance);
                }
            }
            catch (Exception err)
            {
                if (err.InnerException != null)
                    Log.Exception(err.InnerException);
                Log.Exception(err);
            }
            finally
            {
                Monitor.Exit(queue_);
            }
        }

        /// <summary>
        /// Check if Chunk can be fetch in queue 
        /// </summary>
        /// <param name="chunk">Chunk</param>
        /// <param name="tryPassToNextQueue">Allow Chunk to be queued from current -->> Next Queue</param>
        /// <param name="background">Allow Chunk Task for this Queue to process at Background 1-Thread</param>
        /// <returns>Success or not</returns>
        public bool TryAdd(VoxelChunk chunk, bool tryPassToNextQueue, bool background = true)
        {
            bool ret = false;
            try
            {
                // Add Synchronized primiviite for current Queue process
                Monitor.Enter(queue_);
                // A null chunk is skipped and reported as false rather than thrown.
                if (chunk != null)
                {
                    // Check if chunk is visible , if we want to process only VISIBLE CHUNKS, but here chunk that are visible are subscribe
                    if (!needToBeVisible_ || chunk.visible)
                    {
                        // Add primiviite before CheckState, to prevent chunk state change by ParallelConsumer 
                        Monitor.Enter(chunk);

                        // CheckState, to validate chunk state with current queue
                        if (chunk.Is(currentChunkState))
                        {
                            // Items are compared through queue_.Contains, so a chunk already
                            // queued is not added twice or moved to the next state again.
                            var newItem = new VoxelQueueItem();
                            newItem.tryPassToNextQueue = tryPassToNextQueue;
                            newItem.background = background;
                            newItem.chunk = chunk;


                            if (!queue_.Contains(newItem))
                            {
                                // Update ChunkState to be appear in queue prepreation for consumption next by different managers 
                                chunk.UpdateState(QueueChunkState);


                                queue_.Add(newItem);
                                ret = true;
                            }
                        }
                        // This Exit is not in a finally, so an exception inside Is or UpdateState
                        // leaves the chunk lock held.
                        Monitor.Exit(chunk);
                    }
                }
            }
            catch (Exception err)
            {
                Log.Exception(err);
            }
            finally
            {
                Monitor.Exit(queue_);
            }
            return ret;
        }

        /// <summary>
        /// Attempt to execute task with the fetched Chunk
        /// </summary>
        /// <param name="index">Index in Consumer Queue</param>
        public void TryStart(int index = 0)
        {
            // A task run on this thread is followed by the next item in this loop, not by a call
            // from its completion, so working through a long queue does not deepen the stack.
            while (enabled)
            {
                VoxelChunkTask task = null;
                try
                {
                    Monitor.Enter(queue_);
                    // An index past the end returns an empty item whose chunk is null, so nothing
                    // runs.
                    VoxelQueueItem item = GetClosest(index);
                    if (item.chunk != null)
                    {
                        task = GetTask(item.chunk);
                        // A task runs in the background only if both the item and this queue allow it;
                        // otherwise it runs on the calling thread.
                        bool background = item.background && allowBackground;
                        //start in background if  background threads are available
                        if (!background || threadManager_.TryReserve(out task.threadHolder))
                        {
                            //prepare data(and check if it is ok to continue with mesh building)
                            if (task.CollectData())
                            {
                                // Start removes the item and owns the task from here on, so the
                                // release calls below must be skipped.
                                Start(item, task);
                                if (!background && allowAutoStart)
                                    continue;
                                return;
                            }
                            //abort mission
                            ReleaseThread(task);
                            // CollectData refused: the thread slot and the task are returned, and the
                            // item stays queued for a later try.
                            ReleaseTask(task);
                        }
                        //no thread available , we should try another time 
                        else
                            ReleaseTask(task);
                    }
                }
                catch (Exception err)
                {
                    Log.Exception(err);
                    if (task != null)
                    {
                        ReleaseThread(task);
                        ReleaseTask(task);
                    }
                }
                finally
                {
                    Monitor.Exit(queue_);
                }
                return;
            }
        }

        /// <summary>
        /// Returns the item at the index, or an empty item when the index is out of range or on
        /// error; the caller checks chunk for null.
        /// </summary>
        internal VoxelQueueItem GetClosest(int index)
        {
            try
            {
                Monitor.Enter(queue_);
                if (queue_.Count > index)
                {
                    return queue_[index];
                }
                return new VoxelQueueItem();
            }
            catch (Exception err)
            {
                Log.Exception(err);
            }
            finally
            {
                Monitor.Exit(queue_);
            }
            return new VoxelQueueItem();
        }

        /// <summary>
        /// Dequeue manually from queue 
        /// </summary>
        /// <param name="chunk">Chunk to be dequeue</param>
        /// <returns>Success or not</returns>
        internal bool Remove(VoxelChunk chunk)
        {
            try
            {
                Monitor.Enter(queue_);
                // A probe with tryPassToNextQueue false matches a queued item for the chunk
                // whatever that item's flag.
                var newItem = new VoxelQueueItem();
                newItem.tryPassToNextQueue = false;
                newItem.chunk = chunk;
                if (queue_.Contains(newItem))
                {
                    queue_.Remove(newItem);
                    return true;
                }
            }
            catch (Exception err)
            {
                Log.Exception(err);
            }
            finally
            {
                Monitor.Exit(queue_);
            }
            return false;
        }

        /// <summary>
        /// if Task is successfully processed by thread this will be trigger
        /// </summary>
        protected void HandleTaskCompleted(object sender, EventArgs e)
        {
            try
            {
                VoxelChunkTask task = (VoxelChunkTask)sender;
                // A task run on the calling thread is followed by the loop in TryStart instead.
                bool background = task.item.background && allowBackground;
                ReleaseThread(task);
                VoxelChunk chunk = task.Chunk;
                task.ReleaseData();
                task.Chunk = null;
                // The chunk goes on when the item asked for chaining, or when it is Empty, since
                // an empty chunk has no mesh to build.
                if (nextQueue_ != null)
                {
                    //no mesh -> no rendering -> move on
                    if (task.item.tryPassToNextQueue || chunk.Empty)
                    {
                        if (nextQueue_.TryAdd(chunk, task.item.tryPassToNextQueue, task.item.background)
                            && !ThreadManager.profilerMode)
                        {
                            //allow the next queue to create as much Mesh concurrently as possible
                            if (nextQueue_.allowBackground == allowBackground)
                                nextQueue_.TryStart(0);
                        }
                    }
                }
                // The task goes back to the pool only after its chunk and item have been read.
                ReleaseTask(task);
                if (allowAutoStart && background)
                    TryStart();
            }
            catch (Exception err)
            {
                Log.Exception(err);
            }
        }

        // Release additional tasks start by threading start
        private void ReleaseThread(VoxelChunkTask task)
        {
            //release the thread as soon as possible
            if (task.threadHolder != null)
            {
                threadManager_.Release(task.threadHolder);
                task.threadHolder = null;
            }
        }

        // Sort Task queue based on distance i.e which chunk is near to character
        private int SortByDistance(VoxelQueueItem a, VoxelQueueItem b)
        {
            try
            {
                return a.chunk.distance.CompareTo(b.chunk.distance);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Handlers are attached once per pooled task, using the virgin flag, so reused tasks do
        /// not fire HandleTaskCompleted more than once.
        /// </summary>
        private void Start(VoxelQueueItem item, VoxelChunkTask task)
        {
            queue_.Remove(item);
            if (task.virgin)
            {
                task.Completed += HandleTaskCompleted;
                task.virgin = false;
            }
            task.item = item;
            if (item.background && allowBackground)
            {
                threadManager_.Start(task.threadHolder, task.Start,
                                     true, string.Format("{0} {1}", task.GetType().Name, task.Chunk.ToString()));
                if (allowAutoStart)
                    TryStart(0);
            }
            else
            {
                // Foreground path: a slot held from an earlier reservation is returned before the
                // task runs inline; TryStart goes on with the next item.
                ReleaseThread(task);
                task.Start();
            }
        }

        public override string ToString()
        {
            return string.Format("VoxelEnviromentTaskQueue from {0} to {1}",
                VoxelChunkState.ToString(currentChunkState), VoxelChunkState.ToString(QueueChunkState));
        }
    }
}
