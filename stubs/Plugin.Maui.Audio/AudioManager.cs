// Stand-in for the Plugin.Maui.Audio package, which is not served here: the speaker is the
// console, so a play prints what it would sound.
namespace Plugin.Maui.Audio;

public class AudioManager
{
    public static AudioManager Current { get; } = new AudioManager();

    public AudioPlayer CreatePlayer(Stream audioStream) => new AudioPlayer(audioStream);
}

public class AudioPlayer
{
    readonly Stream audioStream;

    public AudioPlayer(Stream audioStream) => this.audioStream = audioStream;

    public void Play() => Console.WriteLine($"AUDIO: playing {audioStream.Length} bytes");
}
