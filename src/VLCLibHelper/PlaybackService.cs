/*
 * Starts building one shared LibVLC instance on a background task at construction; every caller
 * awaits that same task, and disposal awaits and disposes it.
 */
using LibVLCSharp.Shared;

namespace VLCLibHelper;

public class PlaybackService : IPlaybackService, IAsyncDisposable
{
    private readonly Task<LibVLC> _libTask;

    public PlaybackService()
    {
        _libTask = Task.Run(() => new LibVLC("--no-osd"));
    }

    public Task<LibVLC> GetLibVlcAsync() => _libTask;

    public async ValueTask DisposeAsync()
    {
        (await _libTask).Dispose();
    }
}

public interface IPlaybackService
{
    Task<LibVLC> GetLibVlcAsync();
}
