// Stands in for Plugin.SimpleAudioPlayer's player interface (the members the app calls).
namespace Plugin.SimpleAudioPlayer
{
    public interface ISimpleAudioPlayer
    {
        double Volume { get; set; }

        bool Load(System.IO.Stream audioStream);

        void Play();
    }
}
