// Stands in for Plugin.SimpleAudioPlayer's platform player: there is no sound output here, so Load keeps the
// stream's bytes and Play records the play (counted for all players, a Trace line) instead of sounding it.
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Plugin.SimpleAudioPlayer
{
    public class SimpleAudioPlayerImplementation : ISimpleAudioPlayer
    {
        static int mTotalPlayCount;

        byte[] mAudio;

        public static int TotalPlayCount => mTotalPlayCount;

        public double Volume { get; set; } = 1.0;

        public bool Load(Stream audioStream)
        {
            if (audioStream == null)
                return false;

            using (var memory = new MemoryStream())
            {
                audioStream.CopyTo(memory);
                mAudio = memory.ToArray();
            }
            return true;
        }

        public void Play()
        {
            if (mAudio == null)
                return;

            Interlocked.Increment(ref mTotalPlayCount);
            Trace.WriteLine(string.Format("SimpleAudioPlayer: played {0} bytes at volume {1}", mAudio.Length, Volume));
        }
    }
}
