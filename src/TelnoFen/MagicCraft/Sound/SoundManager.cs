/*
 * Builds sounds and groups from the content tables, polls pending loads, plays group effects as
 * one-shots, and cross-fades a looping ambient track. The constructor creates a host GameObject
 * with one AudioSource and a reusable fade sequence. Init creates each Sound, starts its load and
 * queues it in checkForReady, which Update drains as clips finish, so Update must run each frame
 * for clips to appear. SetAmbient picks the next track and replays the sequence, whose midpoint
 * callback SwitchAmbient swaps the clip while the volume is at zero.
 */
using System.Collections.Generic;
using TelnoFen.Infrastructure;
using TelnoFen.Infrastructure.FileSystem;
using TelnoFen.MagicCraft.Content;
using DG.Tweening;
using UnityEngine;

namespace TelnoFen.MagicCraft.Sound
{
    public class SoundManager : Singleton
    {
        public GameObject gameObject { get; private set; }
        public Dictionary<int, Sound> sounds;
        public Dictionary<int, SoundGroup> groups;

        public float EffectsVolume = 0.8f;
        public float MusicVolume = 0.5f;

        private AudioSource audioSource;
        private Sequence SwitchBaseMusic;
        private FilesManager filesManager_;
        private QueueManager queueManager_;
        private List<Sound> checkForReady;
        /// <summary>
        /// Fade factor from 0 to 1 written by the tweens; the source volume is this times
        /// MusicVolume.
        /// </summary>
        float CurrentVolume;

        /// <summary>
        /// True once the current run of the sequence has reached SwitchAmbient; SetAmbient clears
        /// it after restarting.
        /// </summary>
        private bool switched;
        private int nextAmbient;

        /// <summary>
        /// When set before Init, no sounds or groups are loaded.
        /// </summary>
        public static bool INACTIVE = false;

        public SoundManager()
        {
            gameObject = new GameObject("SoundManager");
            sounds = new Dictionary<int, Sound>();
            groups = new Dictionary<int, SoundGroup>();

            checkForReady = new List<Sound>();

            SingletonManager.Get(out filesManager_);
            SingletonManager.Get(out queueManager_);
            InitAmbient();
        }


        public void Update()
        {
            // Iterates over a copy because sounds are removed from checkForReady inside the loop,
            // which would break enumeration of the list itself.
            Sound[] checkArray = checkForReady.ToArray();
            foreach (Sound sound in checkArray)
            {
                if (sound.clip == null)
                {
                    if (sound.UpdateData())
                    {
                        checkForReady.Remove(sound);
                    }
                }
            }
        }


        public void InitAmbient()
        {
            audioSource = gameObject.AddComponent<AudioSource>();
            audioSource.spatialBlend = 0f;
            audioSource.loop = true;

            // Each half of the cross-fade lasts 5 seconds: fade out over 0–5 s, swap at 5 s, fade
            // in over 5–10 s.
            float time = 5f;

            SwitchBaseMusic = DOTween.Sequence();
            // Keeps the sequence alive after it completes so later Rewind and Play calls can
            // replay it.
            SwitchBaseMusic.SetAutoKill(false);

            audioSource.volume = MusicVolume;

            // Both tweens read and write CurrentVolume, and the setter scales it, so a factor of
            // 0.6 with MusicVolume 0.5 gives a source volume of 0.3.
            SwitchBaseMusic.Insert(0f, DOTween.To(() => { return CurrentVolume; }, v =>
             {
                 CurrentVolume = v;
                 audioSource.volume = v * MusicVolume;
             }, 0f, time).SetEase(Ease.InOutQuad));
            // Runs when the fade-out has reached 0, so the clip changes while silent.
            SwitchBaseMusic.InsertCallback(time, SwitchAmbient);
            SwitchBaseMusic.Insert(time, DOTween.To(() => { return CurrentVolume; }, v =>
            {
                CurrentVolume = v;
                audioSource.volume = v * MusicVolume;
            }, 1f, time).SetEase(Ease.InOutQuad));

            SwitchBaseMusic.SetLoops(1);


        }


        /// <summary>
        /// Uses groups[0] directly, so with no ambient group loaded this throws.
        /// </summary>
        public void SetAmbient()
        {
            SoundGroup group = groups[SoundGroups.Ambient];

            nextAmbient = Random.Range(0, group.sounds.Count);

            // Rewinds to the start of the fade-out when idle or when the swap already happened;
            // during a fade-out the sequence keeps running and its callback picks up the new
            // nextAmbient.
            if (!SwitchBaseMusic.IsPlaying())
            {
                SwitchBaseMusic.Rewind();
            }
            else
            {
                if (switched)
                {
                    SwitchBaseMusic.Rewind();
                }
            }

            SwitchBaseMusic.Play();

            switched = false;
        }


        /// <summary>
        /// SwitchAmbient wraps this index by the group size, so with 3 ambient tracks an id of 4
        /// plays track 1.
        /// </summary>
        public void SetAmbient(int soundId)
        {
            nextAmbient = soundId;


            if (!SwitchBaseMusic.IsPlaying())
            {
                SwitchBaseMusic.Rewind();
            }
            else
            {
                if (switched)
                {
                    SwitchBaseMusic.Rewind();
                }
            }

            SwitchBaseMusic.Play();

            switched = false;
        }


        private void SwitchAmbient()
        {
            // Set before the lookup, so a switch that fails still counts as done.
            switched = true;

            try
            {
                SoundGroup group = groups[SoundGroups.Ambient];
                // An empty ambient group divides by zero here, and the catch then pauses the
                // music.
                nextAmbient %= group.sounds.Count;

                audioSource.clip = group.GetClip(nextAmbient);
                audioSource.Play();

                Log.Temp("SwitchAmbient to " + audioSource.clip.name);
            }
            catch
            {
                audioSource.Pause();
            }

        }


        public override void Init()
        {
            SingletonManager.Get<UnityEvent>().Subscribe(UnityEventType.Update, Update);
            if (INACTIVE) return;

            if (ContentMap.Sounds == null)
            {
                return;
            }


            FileHolder holder;
            SoundsEntries soundEntry;
            Sound sound;
            TaskQueue unityQueue = queueManager_.AddUnityThreadQueue();

            // Sounds are keyed by content id; a duplicate id makes Add throw and ends Init.
            foreach (var pair in ContentMap.Sounds)
            {
                sound = new Sound();
                soundEntry = pair.Value;
                sound.name = soundEntry.title;
                sound.filename = soundEntry.filename;
                sound.fileHolder = filesManager_.AddLoadBundleTask(soundEntry.GetFullnamePath(), unityQueue, true, true);

                sounds.Add(soundEntry.id, sound);
                checkForReady.Add(sound);

                sound.StartLoading();
            }
            SoundGroup group;
            SoundGroupsEntries groupEntry;
            // Groups must all exist before links are read, since each link looks up both its group
            // and its sound by id.
            foreach (var pair in ContentMap.SoundGroups)
            {
                group = new SoundGroup();
                groupEntry = pair.Value;
                group.name = groupEntry.title;
                groups.Add(groupEntry.id, group);
            }
            SoundGroupLinksEntries linkEntry;
            foreach (var pair in ContentMap.SoundGroupLinks)
            {
                linkEntry = pair.Value;
                // A link that names a missing group or sound is logged and skipped, so the
                // remaining links still load.
                try
                {
                    groups[linkEntry.group_id].AddSound(sounds[linkEntry.sound_id]);
                }
                catch (System.Exception ex)
                {
                    Log.Warning($"Cant link sound {linkEntry.sound_id} into group {linkEntry.group_id}\n\n{ex.Message}\n{ex.StackTrace}");
                }
            }
            Log.Temp("sound: done");

        }


        /// <summary>
        /// Plays a random clip of the group as a one-shot at Volume times EffectsVolume, e.g. 0.5 ×
        /// 0.8 = 0.4; a missing or empty group is swallowed by the catch, and a clip that is still
        /// loading is skipped.
        /// </summary>
        public void PlaySound(Vector3 position, int groupId, float Volume = 1)
        {
            try
            {
                SoundGroup group = groups[groupId];

                AudioClip clip = group.GetRandomClip();

                if (clip != null)
                {
                    AudioSource.PlayClipAtPoint(clip, position, Volume * EffectsVolume);
                }
            }
            catch { }
        }


        /// <summary>
        /// soundId is a position in the group's link order, not a content id; an index out of range
        /// is swallowed by the catch.
        /// </summary>
        public void PlaySound(Vector3 position, int groupId, int soundId, float Volume = 1)
        {
            try
            {
                SoundGroup group = groups[groupId];

                AudioClip clip = group.GetClip(soundId);

                if (clip != null)
                {
                    AudioSource.PlayClipAtPoint(clip, position, Volume * EffectsVolume);
                }
            }
            catch { }
        }
    }
}
