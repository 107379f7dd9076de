using Xunit;

public class AudioTests : GameTest
{
    [Fact]
    public void SelectedSongPlaysWhenGamePlayStarts()
    {
        Play(3);
        Run(1f);
        Assert.InRange(MusicTime, 900f, 1100f);
        Assert.Equal(30000, AudioManager.Instance.GetMusicLength());
    }

    [Fact]
    public void SongIndexOutOfRangePlaysNoneAndWarns()
    {
        Play(10);
        Run(1f);
        Assert.Equal(0f, MusicTime);
        Assert.Equal(120000, AudioManager.Instance.GetMusicLength());
        Assert.Contains("유효하지 않은 곡 인덱스", log.ToString());
    }
}
