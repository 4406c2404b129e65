// Stand-in for the Windows Media Player library (WMPLib), which can't be had on this machine.
// It plays nothing: it keeps the URL, the volume and whether it was asked to play, so a caller
// or a test can read what was asked of it.
namespace WMPLib
{
    public interface WindowsMediaPlayer
    {
        bool windowlessVideo { get; set; }
        string URL { get; set; }
        PlayerControls controls { get; }
        PlayerSettings settings { get; }
    }

    public class WindowsMediaPlayerClass : WindowsMediaPlayer
    {
        private PlayerControls playerControls = new PlayerControls();
        private PlayerSettings playerSettings = new PlayerSettings();

        public bool windowlessVideo { get; set; }
        public string URL { get; set; }
        public PlayerControls controls { get { return playerControls; } }
        public PlayerSettings settings { get { return playerSettings; } }
    }

    public class PlayerControls
    {
        public bool playing;

        public void play()
        {
            playing = true;
        }

        public void stop()
        {
            playing = false;
        }
    }

    public class PlayerSettings
    {
        public int volume;
    }
}
