/*
 * Plays two short embedded sounds, a warning beep and an error beep, through one shared instance
 * created on first use. The static Beep and Error calls build that instance, whose constructor
 * loads each sound into its own player at half volume, then play the matching sound; any exception
 * is swallowed, so a sound failure never reaches the caller.
 */
using FluentAssertions;
using Plugin.SimpleAudioPlayer;
using System;
using System.Reflection;
using System.IO;

namespace Velmeto.Apps.EAS3
{
    public class AudioService
    {
        /// <summary>
        /// Set by the first Beep or Error call; if the constructor throws, it stays null and the
        /// next call tries again.
        /// </summary>
        static AudioService mAudioService = null;
        
        protected ISimpleAudioPlayer mPlayer = null;
        protected ISimpleAudioPlayer mErrorPlayer = null;

        public AudioService()
        {
            // get the sound for the player
            Stream soundStream = GetStreamFromFile("beep-warning.mp3");

            // and fill the sound player
            mPlayer = CrossSimpleAudioPlayer.CreateSimpleAudioPlayer();
            mPlayer.Load(soundStream);
            mPlayer.Volume = 0.5;

            // get the sound for the error player
            Stream errorSoundStream = GetStreamFromFile("beep-error.mp3");

            mErrorPlayer = CrossSimpleAudioPlayer.CreateSimpleAudioPlayer();
            mErrorPlayer.Load(errorSoundStream);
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
            // The filename is appended to a fixed prefix, so "beep-warning.mp3" is looked up as
            // "Velmeto.Apps.EAS3.Resources.beep-warning.mp3".
            return assembly.GetManifestResourceStream("Velmeto.Apps.EAS3.Resources." + filename);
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
