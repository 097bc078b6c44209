using FluentAssertions;
using Plugin.SimpleAudioPlayer;
using System;
using System.Reflection;
using System.IO;

namespace Velmeto.Apps.EAS3
{
    public class AudioService
    {
        static AudioService mAudioService = null;
        
        protected ISimpleAudioPlayer mPlayer = null;
        protected ISimpleAudioPlayer mErrorPlayer = null;

        public AudioService()
        {
            // get the sound for the player
            Stream mSoundStream = GetStreamFromFile("beep-warning.mp3");

            // and fill the sound player
            mPlayer = CrossSimpleAudioPlayer.CreateSimpleAudioPlayer();
            mPlayer.Load(mSoundStream);
            mPlayer.Volume = 0.5;

            // get the sound for the error player
            Stream mErrorSoundStream = GetStreamFromFile("beep-error.mp3");

            mErrorPlayer = CrossSimpleAudioPlayer.CreateSimpleAudioPlayer();
            mErrorPlayer.Load(mErrorSoundStream);
            mErrorPlayer.Volume = 0.5;
        }

        public void PlayBeep()
        {
            mPlayer.Play();
        }

        public void PlayErrorBeep()
        {
            mErrorPlayer.Play();
        }

        protected Stream GetStreamFromFile(string filename)
        {
            var assembly = typeof(AudioService).GetTypeInfo().Assembly;
            var stream = assembly.GetManifestResourceStream("Velmeto.Apps.EAS3.Resources." + filename);
            return stream;
        }

        public static void Beep()
        {
            try
            {
                mAudioService = mAudioService ?? new AudioService();
                mAudioService.PlayBeep();
            }
            catch (Exception)
            {

            }
        }

        public static void Error()
        {
            try
            {
                mAudioService = mAudioService ?? new AudioService();
                mAudioService.PlayErrorBeep();
            }
            catch (Exception)
            {

            }
        }
    }
}
