/*
 * Wraps a SoundPlayer: setting the location loads the sound, which can then be played once, looped
 * or stopped.
 */
using System.Media;
using System.Threading;

namespace Planar {
public class Sound {
    private SoundPlayer player = new SoundPlayer();
    private Thread playerThread;

    public Sound() {}

    public string URL {
        get { return player.SoundLocation; }
        // Load reads the sound synchronously here, so the setter blocks until loading finishes.
        set { player.SoundLocation = value; player.Load(); }
    }

    public void play() {
        player.Play();
    }

    public void play_looping() {
        player.PlayLooping();
    }

    public void stop() {
        player.Stop();
    }
}

}
