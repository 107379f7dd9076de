/// <summary>
/// Set by the song select screen; AudioManager.PlayMusic reads it to pick the song.
/// </summary>
public static class SelectedSongData
{
    public static int SelectedSongIndex;
}
