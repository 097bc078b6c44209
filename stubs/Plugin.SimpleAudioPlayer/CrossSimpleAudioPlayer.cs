// Stands in for Plugin.SimpleAudioPlayer's factory: on the phone it makes a platform media player; here it makes
// a SimpleAudioPlayerImplementation that records its plays.
namespace Plugin.SimpleAudioPlayer
{
    public static class CrossSimpleAudioPlayer
    {
        public static ISimpleAudioPlayer CreateSimpleAudioPlayer() => new SimpleAudioPlayerImplementation();
    }
}
