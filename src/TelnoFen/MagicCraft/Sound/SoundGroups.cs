/*
 * Holds ids of known sound groups, and a group type that keeps its sounds both in link order, for
 * index and random picks, and by name, for lookup by title.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TelnoFen.MagicCraft.Sound
{
    public class SoundGroups
    {
        /// <summary>
        /// SoundManager treats group id 0 as the ambient music group.
        /// </summary>
        public const int Ambient = 0;
        public const int Hit = 1;
        public const int HitStone = 2;
    }


    public class SoundGroup
    {
        public string name;
        public List<Sound> sounds;
        public Dictionary<string, Sound> soundsByNames;

        public SoundGroup()
        {
            sounds = new List<Sound>();
            soundsByNames = new Dictionary<string, Sound>();
        }


        public void AddSound(Sound sound)
        {
            sounds.Add(sound);
            // A duplicate name makes this Add throw after the list has already taken the sound.
            soundsByNames.Add(sound.name, sound);
        }


        public AudioClip GetRandomClip()
        {
            // The int overload of Random.Range excludes the upper bound, so the index runs from 0
            // to Count-1; an empty group throws here.
            Sound sound = sounds[Random.Range(0, sounds.Count)];

            return sound.clip;
        }


        public AudioClip GetClip(int index)
        {
            Sound sound = sounds[index];
            return sound == null ? null : sound.clip;
        }


        public AudioClip GetClip(string name)
        {
            if (soundsByNames.ContainsKey(name))
            {
                return soundsByNames[name].clip;
            }
            else
            {
                return null;
            }
        }
    }
}
