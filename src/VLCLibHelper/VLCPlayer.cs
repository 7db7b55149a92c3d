/*
 * Wraps a libVLC MediaPlayer for a WPF window. Initialize must run first: it takes the shared
 * LibVLC from the service container, creates the player and hooks its events. Player callbacks are
 * re-raised as this class's events through the window's Dispatcher. The first length report after
 * each Opening marks the media as loaded and checks whether it is a 360° equirectangular video.
 * Open replaces and plays the current Media, and 360 videos can then be steered by keys, mouse
 * drags and the wheel in fixed 2° steps. Thumbnail and scene-capture requests arriving through
 * ImageGenerator are served by an FFmpeg-based extractor rather than by libVLC.
 */
using ControlLibrary;
using FileThumbnail;
using LibVLCSharp.Shared;
using Microsoft.Extensions.DependencyInjection;
using MViewVLC;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace VLCLibHelper;

public class VLCPlayer
{
    /// <summary>
    /// Receives the player time exactly as TimeChanged reports it, in milliseconds.
    /// </summary>
    public delegate void TimerHandler(long time);

    private LibVLC? _libVLC;
    private Media? _Media;

    public MediaPlayer? MediaPlayer { get; private set; }

    /// <summary>
    /// These getters dereference MediaPlayer with "!", so they throw before Initialize has created
    /// a player, while the setters then silently do nothing.
    /// </summary>
    public int Volume { get => MediaPlayer!.Volume; set { MediaPlayer?.Volume = value; } }
    public bool isLoopPlay { get; set; }
    public bool is360Video { get; private set; }
    public bool isPlaying => MediaPlayer!.IsPlaying;
    public bool isMuted { get => MediaPlayer!.Mute; set { MediaPlayer?.Mute = value; } }
    public float SpeedRatio { get => MediaPlayer!.Rate; set { MediaPlayer?.SetRate(value); } }
    public double TotalMilliseconds => MediaPlayer!.Length;
    /// <summary>
    /// Converts player milliseconds to ticks, for example 1500 ms × 10,000 = 15,000,000 ticks = 1.5
    /// s; the setter seeks instead of reading.
    /// </summary>
    public TimeSpan Position { get => new TimeSpan(MediaPlayer!.Time * TimeSpan.TicksPerMillisecond); set { MediaPlayer?.SeekTo(value); } }
    public MediaPlayer? MP { get => MediaPlayer; }

    public event TimerHandler? EventTimer;
    public event EventHandler? MediaOpened;
    public event EventHandler? MediaLoaded;
    public event EventHandler? MediaEnded;
    public event EventHandler? MediaFailed;
    public event EventHandler? VLCLoaded;
    public event FileThumbnail.ThumbnailImage.EndThumbnailHandler? EndThumbnail;
    private MainWindow? _main;
    /// <summary>
    /// Token source for the current thumbnail run: ThumbCancel cancels it, and each GetThumbnail
    /// call disposes it and creates a fresh one.
    /// </summary>
    private CancellationTokenSource _thumCancel = new CancellationTokenSource();

    /// <summary>
    /// Drag state: _down while the left button is held inside the view, _start where it was
    /// pressed, and _yaw_on/_pitch_on lock a drag to one axis once chosen.
    /// </summary>
    private bool _down = false;
    private bool _yaw_on = false;
    private bool _pitch_on = false;
    private Point _start;
    /// <summary>
    /// Every keyboard, drag and wheel change is a fixed 2° step, negated when reverse is true.
    /// </summary>
    private float StepDeg(bool reverse) => reverse ? -2 : 2;

    public VLCPlayer()
    {
    }

    public async Task Initialize(MainWindow main)
    {
        _main = main;
        // Without a service provider, playback is null: no player is created and no player events
        // are attached, yet the ImageGenerator handlers are still registered and VLCLoaded is
        // still raised.
        var playback = App.Services?.GetRequiredService<IPlaybackService>();

        if(playback is not null)
        {
            _libVLC = await playback.GetLibVlcAsync();
            MediaPlayer = new MediaPlayer(_libVLC);
        }

        if(MediaPlayer != null)
        { 
            MediaPlayer.Opening += OnOpening;
            MediaPlayer.LengthChanged += OnLengthChanged;
            MediaPlayer.TimeChanged += OnTimeChanged;
            MediaPlayer.EndReached += OnEndReached;
            MediaPlayer.EncounteredError += OnEncounteredError;
            // Suppresses.Saver is called with true when playback starts and with false on end or
            // error.
            MediaPlayer.Playing += (s, e) => { Suppresses.Saver(true, true); };
        }

        ImageGenerator.SceneToImage += SceneToImage;
        ImageGenerator.CreateThumbnail += GetThumbnail;
        ImageGenerator.CancelThumbnail += ThumbCancel;

        // Queued on the UI thread and not awaited, so Initialize completes before subscribers run.
        _ = this._main.Dispatcher.BeginInvoke(() => VLCLoaded?.Invoke(this, EventArgs.Empty));
    }

    /// <summary>
    /// Cleared on every Opening so that only the first LengthChanged of each media raises
    /// MediaLoaded and re-runs the 360 check.
    /// </summary>
    private bool isLoaded = false;

    private void OnOpening(object? s, EventArgs e)
    {
        isLoaded = false;
        // libVLC raises events on its own threads; BeginInvoke forwards them to the window's UI
        // thread without blocking the player thread.
        this._main!.Dispatcher.BeginInvoke(() => MediaOpened?.Invoke(this, EventArgs.Empty));
    }

    private void OnLengthChanged(object? s, MediaPlayerLengthChangedEventArgs e)
    {
        if (!isLoaded)
        {
            isLoaded = true;
            // Set before MediaLoaded is queued, so its handlers already see the new value.
            is360Video = Check360Video();
            this._main!.Dispatcher.BeginInvoke(async () =>
            {
                MediaLoaded?.Invoke(this, EventArgs.Empty);
            });
        }
    }

    private void OnTimeChanged(object? s, MediaPlayerTimeChangedEventArgs e)
    {
        // Every time update queues a separate dispatcher call carrying that update's time.
        this._main!.Dispatcher.BeginInvoke(() => EventTimer?.Invoke(e.Time));
    }

    private void OnEndReached(object? s, EventArgs e)
    {
        this._main!.Dispatcher.BeginInvoke(() => MediaEnded?.Invoke(this, EventArgs.Empty));
        Suppresses.Saver(false, true);
    }
    private void OnEncounteredError(object? s, EventArgs e)
    {
        this._main!.Dispatcher.BeginInvoke(() => MediaFailed?.Invoke(this, EventArgs.Empty));
        Suppresses.Saver(false, true);
    }

    /// <summary>
    /// True as soon as any video track of the current Media reports an equirectangular projection;
    /// false with no Media or no such track.
    /// </summary>
    private bool Check360Video()
    {
        if (_Media == null)
        {
            return false;
        }
        foreach (MediaTrack track in _Media.Tracks)
        {
            if (TrackType.Video == track.TrackType)
            {
                if (VideoProjection.Equirectangular == track.Data.Video.Projection)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Asks video output 0 for its pixel dimensions; returns Size.Empty when there is no player or
    /// the query fails.
    /// </summary>
    public Size OriginalSize()
    {
        if (MediaPlayer == null)
        {
            return Size.Empty;
        }

        uint width = 0;
        uint height = 0;

        if (!MediaPlayer.Size(0, ref width, ref height))
        {
            return Size.Empty;
        }
        return new Size(width, height);
    }

    /// <summary>
    /// Does nothing until Initialize has obtained LibVLC.
    /// </summary>
    public void Open(string file)
    {
        if (_libVLC == null)
        {
            return;
        }

        // The previous Media is disposed before being replaced, so only the current one is held.
        if (_Media != null)
        {
            _Media.Dispose();
        }
        _Media = new Media(_libVLC, file, FromType.FromPath);

        Start();
    }

    public void Start()
    {
        if (MediaPlayer == null || _Media == null)
        {
            return;
        }
        MediaPlayer.Play(_Media);
    }

    /// <summary>
    /// Resumes the current media, skipping the call if it is already playing.
    /// </summary>
    public void Play()
    {
        if (MediaPlayer == null) return;
        if (!MediaPlayer.IsPlaying)
        {
            MediaPlayer.Play();
        }
    }

    public void Pause()
    {
        if (MediaPlayer == null) return;
        MediaPlayer.Pause();
    }

    public void Stop()
    {
        if (MediaPlayer == null) return;
        MediaPlayer.Stop();
    }

    public bool TakeSnapshot(string filePath, uint width = 0, uint height = 0)
    {
        if (MediaPlayer == null) return false;
        // Captures video output 0 to filePath; the width and height are passed through to libVLC
        // unchanged.
        return MediaPlayer.TakeSnapshot(0, filePath, width, height);
    }

    public bool UpdateViewpoint(float yaw, float pitch, float roll, float fov, bool absolute = true)
    {
        // Viewpoint changes are refused unless the current media was detected as 360.
        if (MediaPlayer == null || !is360Video) return false;
        return MediaPlayer.UpdateViewpoint(yaw, pitch, roll, fov, absolute);
    }

    public void KeyDirection(Key key)
    {
        if (MediaPlayer == null || !is360Video) return;

        bool absolute = false;

        // An equality test, so only Shift on its own reverses the step; Shift together with Ctrl
        // does not.
        bool shift_on = Keyboard.Modifiers == ModifierKeys.Shift;

        float yaw = 0;
        float pitch = 0;
        float roll = 0;
        float fov = 0;

        // Steps are relative; for example, Shift+X sends yaw −2 and Y alone sends pitch +2. Any
        // other key returns without an update.
        switch (key)
        {
        case Key.X:
            yaw = StepDeg(shift_on); break;
        case Key.Y:
            pitch = StepDeg(shift_on); break;
        case Key.R:
            roll = StepDeg(shift_on); break;
        case Key.Z:
            fov = StepDeg(shift_on); break;
        // An absolute reset to straight ahead with a field of view of 80, the same reset that a
        // right-button release performs.
        case Key.Home:
            yaw = pitch = roll = 0;
            fov = 80;
            absolute = true;
            break;
        default:
            return;
        }

        MediaPlayer.UpdateViewpoint(yaw, pitch, roll, fov, absolute);
    }

    public void MouseDirection(MouseHookedEventArgs arg)
    {
        if (MediaPlayer == null || !is360Video || _main == null) return;

        // Converts the hooked screen coordinate into videoViewbox coordinates; events outside the
        // box, including button events, are ignored.
        Point point = _main.videoViewbox.PointFromScreen(new Point(arg.Point.X, arg.Point.Y));
        if(point.X < 0 || point.Y < 0 || point.X > _main.videoViewbox.ActualWidth || point.Y > _main.videoViewbox.ActualHeight) return;

        float yaw = 0;
        float pitch = 0;
        float roll = 0;
        float fov = 0;

        switch (arg.Message)
        {
        case MouseMessage.WM_LBUTTONDOWN:
            _down = true;
            _start = point;
            break;
        case MouseMessage.WM_LBUTTONUP:
            _down = false;
            _yaw_on = _pitch_on = false;
            break;
        case MouseMessage.WM_RBUTTONUP:
            // リセット
            MediaPlayer.UpdateViewpoint(0, 0, 0, 80, true);
            return;
        case MouseMessage.WM_MOUSEMOVE:
            if (_down)
            {
                // 座標の取得
                Vector v = point - _start;

                // Moves under 5 px from the press point are ignored, so small jitter does not
                // start a rotation.
                if (v.Length < 5) return;

                // _start is never advanced, so once an axis is locked, each move event adds
                // another 2° step in the direction of the pointer's side of the press point.
                if (_yaw_on)
                {
                    yaw = StepDeg(point.X < _start.X);
                } else
                if (_pitch_on)
                {
                    pitch = StepDeg(_start.Y < point.Y);
                } else
                {
                    // Screen Y grows downward. Example: start (100,100) to (110,102) gives
                    // v=(10,2), length ≈10.2, angle ≈11.3°, so a yaw step of +2 locks the drag to
                    // yaw.
                    double degree = Math.Atan2(v.Y, v.X) * 180 / Math.PI;
                    double abs = Math.Abs(degree);
                    if(abs < 20 || 160 < abs)
                    {
                        yaw = StepDeg(point.X < _start.X);
                        _yaw_on = true;
                    } else
                    if(70 < abs && abs < 110)
                    {
                        pitch = StepDeg(_start.Y < point.Y);
                        _pitch_on = true;
                    } else
                    {
                        // Diagonal drags are not locked; the roll sign is recomputed on every
                        // move.
                        roll = StepDeg(degree < 0);
                    }
                }
                MediaPlayer.UpdateViewpoint(yaw, pitch, roll, fov, false);
            }
            break;
        case MouseMessage.WM_MOUSEWHEEL:
            // Only when IsOneWheel is set: a downward wheel narrows the field of view by 2 and an
            // upward one widens it by 2.
            if (arg.WheelData.IsOneWheel)
            {
                fov = StepDeg(WheelDirection.Down == arg.WheelData.Direction);
                MediaPlayer.UpdateViewpoint(yaw, pitch, roll, fov, false);
            }
            break;
        default:
            break;
        }
    }

    public void ThumbCancel()
    {
        _thumCancel.Cancel();    
    }

    /// <summary>
    /// First extracts count evenly spread frames (mode 2), then frames at the marked times (mode
    /// 1), handing each set to thi. It then raises EndThumbnail on the UI thread with thi.isThumb.
    /// </summary>
    public async Task GetThumbnail(string file, ThumbnailImage thi, List<long> vMark, int width = 200, int count = 26)
    {
        if (_main == null) return;
        if (_thumCancel != null)
        {
            _thumCancel.Dispose();
        }
        try
        {
            _thumCancel = new CancellationTokenSource();
            VideoLibrary.ThumbnailExtractor thumb = new VideoLibrary.ThumbnailExtractor();
            List<THUMB> ths = new List<THUMB>();
            // The token comes from the source that ThumbCancel cancels.
            foreach (VideoLibrary.ThumbnailFrame frame in thumb.CreateThumbnails(file, count, _thumCancel.Token))
            {
                ths.Add(new THUMB() { bitmap = VideoLibrary.ThumbnailExtensions.ToBitmapSource(frame, width), time = TimeSpan.FromSeconds(frame.TargetSeconds) });
            }
            thi.SetThumbnail(ths, 2);

            List<double> vList = new List<double>();
            // vMark holds ticks; dividing by 10^7 gives seconds, for example 50,000,000 ticks
            // gives 5.0 s.
            vMark.ForEach(t => vList.Add(t / 10000000.0));
            IList<VideoLibrary.ThumbnailFrame> frames = thumb.GetThumbnails(file, vList, _thumCancel.Token);
            ths.Clear();
            foreach (VideoLibrary.ThumbnailFrame frame in frames)
            {
                ths.Add(new THUMB() { bitmap = VideoLibrary.ThumbnailExtensions.ToBitmapSource(frame, width), time = TimeSpan.FromSeconds(frame.TargetSeconds) });
            }
            thi.SetThumbnail(ths, 1);

            await _main.Dispatcher.BeginInvoke(() =>
            {
                EndThumbnail?.Invoke(this, thi.isThumb);
            });
        }
        catch
        {
        }
    }

    /// <summary>
    /// Uses a fresh extractor for one frame at pos; it returns null when no single frame comes
    /// back, and a width of 0 keeps the full size.
    /// </summary>
    public BitmapSource? SceneToImage(string file, TimeSpan pos, int width = 0)
    {
        VideoLibrary.ThumbnailExtractor thumb = new VideoLibrary.ThumbnailExtractor();
        VideoLibrary.ThumbnailFrame? frame = thumb.GetThumbnailAt(file, pos.TotalSeconds);

        if(frame == null)
        {
            return null;
        }

        return VideoLibrary.ThumbnailExtensions.ToBitmapSource(frame, width);
    }
}
