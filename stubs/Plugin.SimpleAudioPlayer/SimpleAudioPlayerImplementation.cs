// Stands in for Plugin.SimpleAudioPlayer's platform player: there is no sound output here, so Load keeps the
// stream's bytes and Play records the play (counts for this player and for all players, the length played,
// a Trace line) instead of sounding it.
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Plugin.SimpleAudioPlayer
{
    public class SimpleAudioPlayerImplementation : ISimpleAudioPlayer
    {
        static int mTotalPlayCount;
        static long mLastPlayedLength;

        byte[] mAudio;
        int mPlayCount;

        public static int TotalPlayCount => mTotalPlayCount;

        public static long LastPlayedLength => Interlocked.Read(ref mLastPlayedLength);

        public double Volume { get; set; } = 1.0;

        public int PlayCount => mPlayCount;

        public long Length => mAudio?.Length ?? 0;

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

            Interlocked.Increment(ref mPlayCount);
            Interlocked.Increment(ref mTotalPlayCount);
            Interlocked.Exchange(ref mLastPlayedLength, mAudio.Length);
            Trace.WriteLine(string.Format("SimpleAudioPlayer: played {0} bytes at volume {1}", mAudio.Length, Volume));
        }
    }
}
