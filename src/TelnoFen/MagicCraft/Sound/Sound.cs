/*
 * Loads one audio file from the sounds folder under the application data path: StartLoading starts
 * a WWW request, and UpdateData, polled after it, turns the finished download into the clip once.
 */
using TelnoFen.Infrastructure.FileSystem;
using UnityEngine;

namespace TelnoFen.MagicCraft.Sound
{
    public class Sound
    {
        public string name;
        public string filename;
        public FileHolder fileHolder;
        public AudioClip clip { get; private set; }
        private WWW www;


        public Sound()
        {
            clip = null;
        }


        public void StartLoading()
        {
            string path = "file:///" + Application.dataPath + "/sounds/" + filename;
            www = new WWW(path);
        }


        /// <summary>
        /// Returns true only on the call that assigns the clip, because clip is non-null
        /// afterwards; calling it before StartLoading finds www null.
        /// </summary>
        public bool UpdateData()
        {
            bool result = www.isDone && clip == null;

            if (result)
            {
                clip = www.GetAudioClip(false, false);
                www.Dispose();
            }

            return result;
        }
    }
}
