/*
 * One inventory slot: its code sent to the server (group key and index, e.g. "p0"), its index in
 * the group, the article it holds and how many. A slot without an article or count is empty.
 */
namespace TelnoFen.MagicCraft.Models
{
    public class SlotModel
    {
        public string name;
        public int index;
        public ushort artikul;
        public int count;

        public bool IsEmpty
        {
            get { return artikul == 0 || count <= 0; }
        }
    }
}
