namespace Planar
{
    public class Sound
    {
        WMPLib.WindowsMediaPlayerClass player;
        /// <summary>
        /// Set by play_looping and cleared by stop; stateChange reads it to decide whether to
        /// restart.
        /// </summary>
        bool looping;
        public string URL { get {return player.sourceURL;} set {player.URL = value;} }
        public void play()
        {
            player.play();
        }
        public void play_looping()
        {
            looping = true;
            player.play();
        }
        /// <summary>
        /// Restarts playback if looping is set and the player is stopped; stop clears looping
        /// first, so an explicit stop stays stopped.
        /// </summary>
        void stateChange(int newState)
        {
            if (looping && player.playState == WMPLib.WMPPlayState.wmppsStopped)
                player.play();
        }
        public void stop()
        {
            looping = false;
            player.controls.stop();
        }
    }
}
