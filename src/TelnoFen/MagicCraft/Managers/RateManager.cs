/*
 * Holds the app-rating prompt state that SynchronisePlayerTask loads from the server's
 * "app_rating" data and uses to set disabled.
 */
using TelnoFen.Infrastructure;

namespace TelnoFen.MagicCraft.Managers
{
    class RateManager : Singleton
    {
        public bool disabled = false;

        public int reward_time;
        public int refusal_time;
        public int refusal_cnt;


        public bool firstInPrivate = true;

        public int rating;

        public bool loaded = false;
    }
}
