/*
 * Supplies tasks for the abstract queue from a per-type ThreadObjectPool. GetTask takes a pooled T
 * and assigns the chunk to it.
 */
namespace TelnoFen.VoxelEngine
{
    public partial class VoxelEnviromentTaskQueue<T> : VoxelEnviromentTaskQueue
        where T : VoxelChunkTask, new()
    {
        private ThreadObjectPool<T> pool_;

        public VoxelEnviromentTaskQueue()
        {
            pool_ = new ThreadObjectPool<T>();
        }

        protected override VoxelChunkTask GetTask(VoxelChunk chunk)
        {
            var task = pool_.Get();
            task.Assign(chunk);
            return task;
        }

        protected override void ReleaseTask(VoxelChunkTask task)
        {
            // The cast requires a T, which holds for every task handed out by GetTask.
            pool_.Release((T)task);
        }

    }
}
