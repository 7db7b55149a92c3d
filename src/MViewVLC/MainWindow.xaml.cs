/*
 * Runs the player window: it opens media given directly, through an .mvlc setting file, by drag
 * and drop, from the recent-file menu or in a copy-data message, plays it through a VLCPlayer, and
 * keeps the sliders, title and taskbar thumb buttons in step. OpenMedia sets isFileChange, Start
 * opens the file, and MediaOpened and MediaLoaded finish per-file setup and clear the flag. A
 * _dbTotalPos below 1 ms means nothing is loaded and blocks most commands. isHoldUpdate, shared by
 * the timer tick, SceneSeek and both sliders, stops slider moves made by code from causing seeks.
 * Closing runs in two passes: save and hide, then write a thumbnail and close again.
 */
using FileThumbnail;
using LibVLCSharp.Shared;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Shell;
using System.Windows.Threading;
using System.Xml.Linq;

using ControlLibrary;
using VideoLibrary;
using VLCLibHelper;

namespace MViewVLC
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Theme helper; Setup runs in Loaded, and in auto mode WndProc hands each message to its
        /// CheckTheme.
        /// </summary>
        readonly ColorTheme _Theme = new();
        /// <summary>
        /// Created in Loaded with a callback that forwards each mouse event argument to
        /// mediaElement.MouseDirection; disposed in the first closing pass.
        /// </summary>
        MouseHook _mouseHook;

        /// <summary>
        /// Playback rate stored in sliderSpeedRatio on a two-part scale: slider 0 to 5 covers rate
        /// 0 to 1 (rate = value / 5), and above 5 each slider step adds 1 (rate = value - 4). Both
        /// directions clamp values at or below 0.1 to 0.1. Example: rate 0.5 sets the slider to 2.5
        /// and reads back 2.5 / 5 = 0.5; rate 2 sets it to 6 and reads back 6 - 4 = 2.
        /// </summary>
        float SpeedSlider
        {
            get
            {
                double val = sliderSpeedRatio.Value;
                return (float)((val <= 0.1) ? 0.1 : (val < 5)? val / 5 : val + 1 - 5);
            }
            set
            {
                sliderSpeedRatio.Value = (value <= 0.1) ? 0.1 : (value < 1)? value * 5 : value - 1 + 5;
            }
        }

        /// <summary>
        /// Builds a new WindowInteropHelper on every read and gives zero until the window's Win32
        /// source exists.
        /// </summary>
        IntPtr Handle => new WindowInteropHelper(this).Handle;

        /// <summary>
        /// Custom system menu from the window resources; the code relies on fixed positions: 0
        /// restore, 1 move, 2 size, 4 maximize, 7 open file and 8 the recent-file submenu. Null if
        /// the resource is absent or not a ContextMenu.
        /// </summary>
        ContextMenu? SystemMenu => Resources["systemMenu"] as ContextMenu;

        /// <summary>
        /// Player wrapper; Loaded awaits its Initialize before handing its MediaPlayer to
        /// videoViewbox.
        /// </summary>
        VLCPlayer mediaElement = new();
        /// <summary>
        /// Path of the media actually playing (for an .mvlc, the media it points to); empty when
        /// nothing is open, and cleared after a failure so the same path can be opened again.
        /// </summary>
        string _fileName = string.Empty;
        /// <summary>
        /// Path of the .mvlc file that supplied _fileName, or empty; used for the recent-file entry
        /// and the extra thumbnail name in mvlc mode.
        /// </summary>
        string _mvlcFile = string.Empty;
        /// <summary>
        /// File name without extension, shown in the window title.
        /// </summary>
        string _videoName = string.Empty;
        string _mediaPath = string.Empty;        // 最後に参照したフォルダー
        string _shortcutF = string.Empty;        // 仮想フォルダーパス
        /// <summary>
        /// Window bounds saved by SizeFitting just before switching to the video's natural size,
        /// put back on the next toggle.
        /// </summary>
        Rect _backRect = Rect.Empty;             // 自然なウィンドウのサイズに戻す処理用
        /// <summary>
        /// Empty until MediaLoaded reads it, and reset to empty by MediaOpened for each new file;
        /// SizeFitting does nothing while it is empty.
        /// </summary>
        Size _original = Size.Empty;            // 本来のビデオのサイズ
        /// <summary>
        /// Media length in milliseconds, set in MediaLoaded; zero while a file is opening or after
        /// a failure, and any value below 1 makes the play, seek, scene and resize commands return
        /// early.
        /// </summary>
        double _dbTotalPos = 0;                    // 動画時間

        /// <summary>
        /// Whether the speed slider and the position slider are shown; toggled by clicking their
        /// labels and saved in UpdateData.
        /// </summary>
        bool isSpeedDisp = true;
        bool isPositionDisp = true;

        /// <summary>
        /// True while the window is at the video's natural size, or maximized because that size did
        /// not fit; tells SizeFitting which way to toggle.
        /// </summary>
        bool isOriginal = false;

        /// <summary>
        /// Set by OpenMedia before a new file is opened; Start then calls Open instead of resuming,
        /// MediaOpened and MediaLoaded do their per-file setup only while it is set, and
        /// MediaLoaded clears it.
        /// </summary>
        bool isFileChange = false;
        /// <summary>
        /// While true the timer tick and the position and speed slider value handlers return
        /// without acting, so code that moves a slider itself sets this around the change.
        /// </summary>
        bool isHoldUpdate = false;
        /// <summary>
        /// True from Start until Stop; SceneSeek also sets it when seeking from the stopped state.
        /// isPaused only has meaning while this is true.
        /// </summary>
        bool isPlaying = false;
        bool isPaused = false;
        /// <summary>
        /// False on the first OnClosing pass, which cancels the close; ThumbUpdate sets it before
        /// calling Close again so the second pass lets the window close.
        /// </summary>
        bool isCloseOK = false;
        /// <summary>
        /// Set from the extension lists in OpenMedia; a file can match neither, in which case it
        /// plays in the video view but ThumbUpdate writes no image for it.
        /// </summary>
        bool isVideo = false;
        bool isMusic = false;

        /// <summary>
        /// Scene thumbnail source: generated after load, read for the scene list, the taskbar
        /// times, favorites and the slider preview, and cancelled before a new file opens or the
        /// window closes.
        /// </summary>
        ThumbnailImage _thumbImage = new(10);

        /// <summary>
        /// システムのDPI
        /// </summary>
        public double SystemDpi { get; private set; } = 1.0;

        /// <summary>
        /// Sets up window options, taskbar buttons, the recent-file menu and player events. The
        /// loading animation runs until the player raises VLCLoaded, whose handler checks the
        /// recent list, opens App.argName and applies the mute style.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            Loaded += MainWindow_Loaded;

            KeyDown += MainWindow_KeyDown;
            // A maximized window fits the position slider after a delay, other sizes fit it at
            // once; any resize that leaves the window not maximized clears isOriginal.
            SizeChanged += (s, e) =>
            {
                SliderSizeChange(WindowState == WindowState.Maximized);

                if (isOriginal && WindowState != WindowState.Maximized)
                    isOriginal = false;
            };

            // Drag and drop is turned off in mvlc mode.
            AllowDrop = !App.MvlcMode;
            DragOver += VideoFile_DragOver;
            Drop += VideoFile_Drop;

            Title = Properties.Resources.AppName;

            // Primary screen scale, e.g. 1.5 at 144 dpi; SizeFitting and SliderSizeChange divide
            // by it to convert between monitor pixels and window units.
            SystemDpi = Libs.GetPrimaryScreenScale().DpiScaleX;

            if (App.SecretMode)
                Icon = new BitmapImage(new Uri("pack://application:,,,/Resources/secret.ico"));

            Topmost = Properties.Settings.Default.TopMost;

            _mediaPath = Properties.Settings.Default.MediaPath;
            _shortcutF = Properties.Settings.Default.ShortCutF;

            ResizeMode = ResizeMode.CanResizeWithGrip;
            TaskbarItemInfo = new TaskbarItemInfo();

            var bitmap = new BitmapImage(new Uri("pack://application:,,,/Resources/toolbarBtn.png"));
            // Creates seven thumb buttons: UpdateTaskBar makes index 0 the play/pause button, and
            // indexes 1 to 6 are jump buttons whose Description holds an hh:mm:ss time. Each crops
            // a 16 x 16 icon at x = i * 16 from the strip, so button 0 starts with the icon at x =
            // 16. All stay disabled until MediaLoaded enables them.
            for (int i = 1; i < 8; i++)
            {
                var thumb = new ThumbButtonInfo();

                thumb.Click += taskToolBar_Click;
                thumb.Description = "Play";
                thumb.IsEnabled = false;
                thumb.ImageSource = new CroppedBitmap(bitmap, new Int32Rect(i * 16, 0, 16, 16));

                TaskbarItemInfo.ThumbButtonInfos.Add(thumb);
            }

            // EndThumbnail passes a flag that enables or disables the scene button.
            _thumbImage.EndThumbnail += (s, e)=> buttonScene.IsEnabled = e;

            Properties.Settings.Default.MRUManage.ClickEvent += MRUFile_Click;
            Properties.Settings.Default.MRUManage.OpenFileEvent += async (s, e) => await Setting();

            // The recent-file submenu is the ninth item of the system menu.
            MenuItem? menu = (SystemMenu?.Items[8] as MenuItem);
            if (menu != null)
            {
                Properties.Settings.Default.MRUManage.SetMenu(menu.Items);
            }

            mediaElement.MediaOpened += MediaElement_MediaOpened;
            mediaElement.MediaLoaded += MediaElement_MediaLoaded;
            mediaElement.MediaEnded += MediaElement_MediaEnded;
            mediaElement.MediaFailed += MediaElement_MediaFailed;

            loading.Start();
            mediaElement.VLCLoaded += async (s, e) =>
            {
                loading.Stop();

                Properties.Settings.Default.MRUManage.CheckMRU(this, Properties.Resources.AppName);
                // OpenMedia returns at once when App.argName is empty.
                await OpenMedia(App.argName);
                MutedStyle();
            };
        }

        /// <summary>
        /// Restores the saved window placement once the Win32 window exists.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            Win32API.SetWindowPosition(Properties.Settings.Default.MainWindow, this, true, false);
        }

        /// <summary>
        /// First pass (isCloseOK false): saves the current file's position, scenes and settings,
        /// cancels the close, hides the window and queues ThumbUpdate, which writes the scene image
        /// and calls Close again. Second pass disposes the VLC media player and returns without
        /// cancelling, so the window closes.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            if (isCloseOK)
            {
                mediaElement.MediaPlayer?.Dispose();
                return;
            }
            
            // Background work is stopped before the state is saved.
            _mouseHook?.Dispose();
            _thumbImage.Cancel();

            // Read once before Stop, so the saved position and the thumbnail use the same time.
            TimeSpan pos = mediaElement.Position;
            // Music saves only the position; other media saves the position plus the scene list
            // when thumbnails are ready; with a length under 1 ms nothing is saved.
            if (isMusic)
            {
                Properties.Settings.Default.MovieList.Rep(_fileName, pos);
            }
            else if (1 < _dbTotalPos)
            {
                Properties.Settings.Default.MovieList.Rep(_fileName, pos, _thumbImage.isThumb ? _thumbImage.vScene : null);
            }

            if (mediaElement.isPlaying)
                mediaElement.Stop();

            UpdateData();

            // SaveSetting takes an output path and the media path, as in Setting; in mvlc mode the
            // output is App.argName, otherwise both arguments are empty.
            if (App.MvlcMode)
                Properties.Settings.Default.SaveSetting(App.argName, _fileName);
            else
                Properties.Settings.Default.SaveSetting("", "");

            // すぐにWindowは消える
            e.Cancel = true;
            Visibility = Visibility.Hidden; 　// すぐにWindowは消えるので先に見えないように

            //サムネイル作成と将来性のある終了処理
            Dispatcher.InvokeAsync(async () =>
            {
                await Task.Delay(10);

                // ThumbUpdate ends by setting isCloseOK and calling Close.
                await ThumbUpdate(pos);
            });

            base.OnClosing(e);
        }

        /// <summary>
        /// Writes the closing scene image, only for video files longer than 1 ms, then starts the
        /// second closing pass.
        /// </summary>
        async Task ThumbUpdate(TimeSpan pos)
        {
            if (isVideo && 1 < _dbTotalPos)
            {
                string mvlcImagePath = string.Empty;
                // In mvlc mode SceneToFile also receives a path in the work folder named from the
                // .mvlc file; otherwise that argument is empty.
                if (App.MvlcMode)
                {
                    // mvlcファイル専用の画像ファイルの名称
                    mvlcImagePath = Path.Combine(App.WorkPath, ThumbnailImage.NameConvert(_mvlcFile) + ".png");
                }
                // 作成にそれなりの時間がかかるかも
                await ThumbnailImage.SceneToFile(_fileName, App.WorkPath, pos, mvlcImagePath, 200);
            }

            isCloseOK = true;
            Close();
        }

        /// <summary>
        /// Saves the current file's position and, for non-music, its scene list and a scene image,
        /// then refreshes that file's recent-list image. Called by OpenMedia before a file switch
        /// and by Setting before writing an .mvlc, so it must run while _fileName still names the
        /// file being saved.
        /// </summary>
        async Task UpdateScene()
        {
            if (1 < _dbTotalPos)
            {
                TimeSpan pos = mediaElement.Position;
                if (isMusic)
                {
                    Properties.Settings.Default.MovieList.Rep(_fileName, pos);
                }
                else
                {
                    Properties.Settings.Default.MovieList.Rep(_fileName, pos, _thumbImage.isThumb ? _thumbImage.vScene : null);
                    await ThumbnailImage.SceneToFile(_fileName, App.WorkPath, pos, null, 200);
                    await Properties.Settings.Default.MRUManage.ImageUpdate(_fileName, true);
                }
            }
        }

        //----- ToolBarButton
        void taskToolBar_Click(object? sender, EventArgs e)
        {
            // Thumb buttons carry their action in Description: "Play" or "Pause" toggles playback,
            // an hh:mm:ss time seeks there, and anything else is ignored.
            if (!(sender is ThumbButtonInfo info))
                return;
            if (("Pause" == info.Description) || ("Play" == info.Description))
            {
                buttonPlay_Click(this, new RoutedEventArgs());
                return;
            }
            // Parses the format written by UpdateButton and MediaLoaded; e.g. "00:25:30" seeks to
            // 25 min 30 s.
            if (TimeSpan.TryParseExact(info.Description, "hh\\:mm\\:ss", null, out TimeSpan time))
            {
                mediaElement.Position = time;
            }
        }

        // -------------------------------------------------------------

        async void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Setup order: theme, message hook, timer, saved display options and volume, mouse
            // hook and thumbnail wiring, then the player; videoViewbox gets the MediaPlayer only
            // after Initialize has completed.
            _Theme.Setup(this, App.DarkMode, App.AutoMode);

            // WndProc handles the system menu, copy-data open requests, theme messages and DPI
            // changes.
            HwndSource.FromHwnd(Handle).AddHook(WndProc);

            // The player's timer reports the position in milliseconds to slidertimer_Tick.
            mediaElement.EventTimer += slidertimer_Tick;

            isSpeedDisp = Properties.Settings.Default.Speed;
            SpeedSlider = Properties.Settings.Default.Playrate;

            sliderSpeedRatio.Visibility = isSpeedDisp? Visibility.Visible : Visibility.Collapsed;
            SpeedRateDisp();

            isPositionDisp = Properties.Settings.Default.Position;
            sliderPosition.Visibility = isPositionDisp? Visibility.Visible : Visibility.Collapsed;

            mediaElement.Volume = Properties.Settings.Default.Volume;
            sliderVolume.ToolTip = sliderVolumeTip();

            _mouseHook = new MouseHook((s, a) => mediaElement.MouseDirection(a));
            thumbList.Active(_thumbImage);
            // The thumbnail list gets the current media path through this callback.
            thumbList.GetMediaPath += ()=> _fileName;

            floatingTip.ImageList = _thumbImage.vPreview;

            await mediaElement.Initialize(this);
            videoViewbox.MediaPlayer = mediaElement.MediaPlayer;
        }

        async void MainWindow_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.A:
                    await Setting();
                    break;

                case Key.O:
                    Openfile_Click(this, null);
                    break;

                case Key.P:
                    // P opens the current file in the program the system associates with its type.
                    if (!File.Exists(_fileName))
                        break;

                    Process.Start(new ProcessStartInfo
                    {
                        FileName = _fileName,
                        UseShellExecute = true
                    });
                    break;

                case Key.C:
                    VideoCapture();
                    break;

                case Key.B:
                case Key.S:
                    {
                        // B skips back and S forward: 10 s plain, 30 s with Shift, 300 s with
                        // Ctrl, 600 s with Shift+Ctrl; any other modifier mix keeps 10 s.
                        int sec = 10;
                        if (Keyboard.Modifiers != ModifierKeys.None)
                        {
                            if (Keyboard.Modifiers == ModifierKeys.Shift)
                                sec = 30;
                            if (Keyboard.Modifiers == ModifierKeys.Control)
                                sec = 300;
                            if (Keyboard.Modifiers == (ModifierKeys.Shift | ModifierKeys.Control))
                                sec = 600;
                        }

                        await SkipTimeLine((Key.B == e.Key) ? -sec : sec);
                    }
                    break;

                case Key.W:
                    SizeFitting();
                    break;

                case Key.M:
                case Key.VolumeMute:
                    await MutedChange();
                    break;

                case Key.Space:
                    buttonPlay_Click(this, e);
                    break;

                case Key.T:
                    Topmost = !Topmost;
                    Properties.Settings.Default.TopMost = Topmost;
                    break;

                case Key.D0:
                case Key.D1:
                case Key.D2:
                case Key.D3:
                case Key.D4:
                case Key.D5:
                case Key.D6:
                case Key.D7:
                case Key.D8:
                case Key.D9:
                case Key.NumPad0:
                case Key.NumPad1:
                case Key.NumPad2:
                case Key.NumPad3:
                case Key.NumPad4:
                case Key.NumPad5:
                case Key.NumPad6:
                case Key.NumPad7:
                case Key.NumPad8:
                case Key.NumPad9:
                    // Passes the raw Key value; TimeLine maps D0 to D9 and NumPad0 to NumPad9 to
                    // scene indexes 0 to 9.
                    await TimeLine((int)e.Key);
                    break;
                // D slows down, U speeds up and N resets to 1.
                case Key.D:
                case Key.N:
                case Key.U:
                    ChangeSpeed(e.Key);
                    break;
                // F adds a favorite scene at the current position; TimeLine treats -1 as that
                // request.
                case Key.F:
                    await TimeLine(-1);
                    break;
                case Key.G:
                    VideoScene();
                    break;
                // L copies scene data to the clipboard: favorites, or the recent-play list with
                // Shift.
                case Key.L:
                    SendListener((ModifierKeys.Shift == Keyboard.Modifiers));
                    break;

                // 同期再生してコメントを表示させるためのキー
                case Key.Home:
                case Key.R:
                case Key.X:
                case Key.Y:
                case Key.Z:
                    mediaElement.KeyDirection(e.Key);
                    break;

                // F2 starts another copy of this program with /sec, the language (/ja when the UI
                // culture's LCID is 1041, Japanese, else /en) and /auto when auto theme is on;
                // already in secret mode it only shows a tip.
                case Key.F2:
                    if (App.SecretMode)
                    {
                        MsgBox.PopupTip(this, Properties.Resources.W_Secret,
                            PlacementMode.Center, 2000);
                    }
                    else
                    {
                        string lang = (1041 == Properties.Resources.Culture.LCID)? "ja" : "en";
                        Process.Start(new ProcessStartInfo
                        {
                            FileName = Environment.ProcessPath,
                            Arguments = $"/{lang} /sec" + ((App.AutoMode) ? " /auto" : string.Empty),
                            UseShellExecute = true
                        });
                    }
                    break;
                case Key.F3:
                    // F3 passes whether Ctrl is held to App.SendToFile.
                    App.SendToFile((Keyboard.Modifiers == ModifierKeys.Control), this);
                    break;
                case Key.F4:
                    // F4 flips the SingleMode setting and shows which mode is now set.
                    Properties.Settings.Default.SingleMode = !Properties.Settings.Default.SingleMode;
                    MsgBox.PopupTip(this, (Properties.Settings.Default.SingleMode) ? Properties.Resources.M_SetSingle
                                                                                   : Properties.Resources.M_SetMulti,
                        PlacementMode.Center, 2000);
                    break;
                case Key.V:
                    App.AboutDlg(Handle);
                    break;
                
                case Key.Escape:
                    Close();
                    break;
                
                // Volume keys change the stored volume in steps of 5, clamped to 0 to 100 (e.g. 98
                // + 5 gives 100); this handler does not touch the player itself.
                case Key.VolumeDown:
                case Key.VolumeUp:
                    int newVol = Properties.Settings.Default.Volume + 
                                    ((Key.VolumeUp == e.Key)? 5 : -5);
                    Properties.Settings.Default.Volume = 100 < newVol? 100 : (newVol < 0)? 0 : newVol;
                    break;
            }
        }

        /// <summary>
        /// Builds text with a "MRUData:" or "Favorite:" header followed by lines
        /// "Image:&lt;png&gt;&gt;File:&lt;media&gt;&gt;Pos:&lt;time&gt;&gt;" and puts it on the
        /// clipboard. Each image is a fresh copy in the work folder named by the current UTC tick
        /// count as 16 hex digits. Any exception is swallowed.
        /// </summary>
        void SendListener(bool mruData)
        {
            try
            {
                StringBuilder img = new();

                img.Append((mruData)? "MRUData:" : "Favorite:");

                if (mruData)
                {
                    // One line per recent entry whose cached thumbnail and media file both exist;
                    // Position is in ticks, so new TimeSpan turns it back into a time.
                    foreach (var inf in Properties.Settings.Default.MovieList.PlayList)
                    {
                        string temp = Path.Combine(App.WorkPath, $"{DateTime.Now.ToUniversalTime().Ticks:x16}.png");
                        string file = Path.Combine(App.WorkPath, ThumbnailImage.NameConvert(inf.strPath) + ".png");
                        if (File.Exists(file) && File.Exists(inf.strPath))
                        {
                            File.Copy(file, temp, true);
                            img.Append($"Image:{temp}>File:{inf.strPath}>Pos:{new TimeSpan(inf.Position)}>\n");
                        }
                    }
                }
                else
                {
                    // For music the single line uses the cached cover image, or the built-in music
                    // icon encoded to PNG when none exists, with the current position.
                    if (isMusic)
                    {
                        string outFile = Path.Combine(App.WorkPath, $"{DateTime.Now.ToUniversalTime().Ticks:x16}.png");
                        string inFile = Path.Combine(App.WorkPath, ThumbnailImage.NameConvert(_fileName) + ".png");
                        if (File.Exists(inFile))
                        {
                            File.Copy(inFile, outFile, true);
                        }
                        else
                        {
                            BitmapImage bitmap = new BitmapImage(new Uri("pack://application:,,,/Resources/music.png"));
                            using (FileStream fs = new FileStream(outFile, FileMode.Create))
                            {
                                PngBitmapEncoder encoder = new PngBitmapEncoder();
                                encoder.Frames.Add(BitmapFrame.Create(bitmap));
                                encoder.Save(fs);
                            }
                        }
                        img.Append($"Image:{outFile}>File:{_fileName}>Pos:{mediaElement.Position}>\n");
                    }
                    else if (_thumbImage.isThumb)
                    {
                        // Otherwise one line per generated scene, each bitmap written to its own
                        // file; with no thumbnails only the header is copied.
                        foreach (var inf in _thumbImage.vScene)
                        {
                            string temp = Path.Combine(App.WorkPath, $"{DateTime.Now.ToUniversalTime().Ticks:x16}.png");
                            ThumbnailImage.SceneToFile(temp, inf.bitmap);
                            img.Append($"Image:{temp}>File:{_fileName}>Pos:{inf.time}>\n");
                        }
                    }
                }

                Clipboard.Clear();
                Clipboard.SetDataObject(img.ToString());
            }
            catch { }
        }
        /// <summary>
        /// Copies window placement, folders, slider visibility and speed into Settings; OnClosing
        /// and Setting call SaveSetting after it.
        /// </summary>
        void UpdateData()
        {
            Properties.Settings.Default.MainWindow = Win32API.GetWindowPosition(this);

            Properties.Settings.Default.MediaPath = _mediaPath;
            Properties.Settings.Default.ShortCutF = _shortcutF;

            Properties.Settings.Default.Speed = isSpeedDisp;
            Properties.Settings.Default.Position = isPositionDisp;

            Properties.Settings.Default.Playrate = SpeedSlider;
        }

        // システムメニュー
        void Restores_Click(object sender, RoutedEventArgs e)
           => Win32API.SendMessage(Handle,
                Win32API.WM_SYSCOMMAND, Win32API.SC_RESTORE, IntPtr.Zero);
        /// <summary>
        /// These system-menu handlers send WM_SYSCOMMAND to this window so Windows performs the
        /// restore, move, size, minimize or maximize itself.
        /// </summary>
        void Move_Click(object sender, RoutedEventArgs e)
           => Win32API.SendMessage(Handle,
                Win32API.WM_SYSCOMMAND, Win32API.SC_MOVE, IntPtr.Zero);
        void Size_Click(object sender, RoutedEventArgs e)
            => Win32API.SendMessage(Handle,
                Win32API.WM_SYSCOMMAND, Win32API.SC_SIZE, IntPtr.Zero);
        void Minimum_Click(object sender, RoutedEventArgs e)
            => Win32API.SendMessage(Handle,
                Win32API.WM_SYSCOMMAND, Win32API.SC_MINIMIZE, IntPtr.Zero);
        void Maximum_Click(object sender, RoutedEventArgs e)
            => Win32API.SendMessage(Handle,
                Win32API.WM_SYSCOMMAND, Win32API.SC_MAXIMIZE, IntPtr.Zero);

        async void Config_Click(object sender, RoutedEventArgs e) 
            => await Setting();

        /// <summary>
        /// Nothing happens if the dialog is cancelled.
        /// </summary>
        async void Openfile_Click(object sender, RoutedEventArgs e)
        {
            if (fileSelect(out string file))
                await OpenMedia(file);
        }

        /// <summary>
        /// The recent-file manager passes the chosen path as the sender.
        /// </summary>
        async void MRUFile_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is string file))
                return;
            await OpenMedia(file);
        }

        void Version_Click(object sender, RoutedEventArgs e)
            => App.AboutDlg(Handle);

        void Close_Click(object sender, RoutedEventArgs e)
            => Close();

        /// <summary>
        /// Popup placement callback: one placement putting the popup's top-left at the target's
        /// top-left, with a vertical primary axis.
        /// </summary>
        public CustomPopupPlacement[] placePopup(Size popupSize, Size targetSize, Point offset)
        {
            return new CustomPopupPlacement[] {
                new CustomPopupPlacement(new Point(0, 0), PopupPrimaryAxis.Vertical) };
        }

        /// <summary>
        /// Opens the custom system menu with items matching the window state: restore only when
        /// maximized; move, size and maximize only when not.
        /// </summary>
        void ShowContextMenu()
        {
            if (SystemMenu == null)
                return;

            SystemMenu.PlacementTarget = this;

            bool exMode = (WindowState == WindowState.Maximized);


            MenuItem? menu = (SystemMenu.Items[0] as MenuItem);     //　restores
            if (menu != null)
                menu.IsEnabled = exMode;

            menu = (SystemMenu.Items[1] as MenuItem);               // move
            if (menu != null)
                menu.IsEnabled = !exMode;

            menu = (SystemMenu.Items[2] as MenuItem);               // size
            if (menu != null)
                menu.IsEnabled = !exMode;

            menu = (SystemMenu.Items[4] as MenuItem);               // maximum
            if (menu != null)
                menu.IsEnabled = !exMode;

            // In mvlc mode the open, recent-file and following items are removed: each of the
            // three RemoveAt(7) calls takes whatever is now at index 7. The header check makes
            // this happen only on the first opening.
            if (App.MvlcMode)
            {
                menu = SystemMenu.Items.GetItemAt(7) as MenuItem;    // open file
                if (menu != null)
                {
                    if ((string)menu.Header == ControlLibrary.Properties.Resources.M_Open)
                    {
                        SystemMenu.Items.RemoveAt(7);
                        SystemMenu.Items.RemoveAt(7);
                        SystemMenu.Items.RemoveAt(7);
                    }
                }
            }
            else
            {
                menu = (SystemMenu.Items[7] as MenuItem);           // open file
                if (menu != null)
                    menu.IsEnabled = true;

                // The recent submenu is enabled only when the list has entries and is rebuilt from
                // the manager each time the menu opens.
                menu = (SystemMenu.Items[8] as MenuItem);
                if (menu != null)
                    menu.IsEnabled = 0 < Properties.Settings.Default.MRUManage.Count;

                menu?.Items.Clear();
                Properties.Settings.Default.MRUManage.Update(menu?.Items);
            }

            SystemMenu.IsOpen = true;
        }
        /// <summary>
        /// With Alt held WPF reports Space in SystemKey, so Alt+Space is caught here to show the
        /// custom menu and marked handled; other keys go on to the base handler.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if ((ModifierKeys.Alt == Keyboard.Modifiers) && (e.SystemKey == Key.Space))
            {
                ShowContextMenu();
                e.Handled = true;
            }
            else
                base.OnKeyDown(e);
        }

        /// <summary>
        /// Window message hook; it returns zero for every message and sets handled for the ones it
        /// deals with.
        /// </summary>
        IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            Win32API.SystemMenu(ShowContextMenu, msg, wParam, ref handled);

            if (Win32API.WM_COPYDATA == msg)
            {
                // Copy-data text is either a path or "path>start time"; e.g. "movie.mp4>00:12:30"
                // opens movie.mp4 with App.StartTime 12 min 30 s, which MediaLoaded applies. An
                // unparsable time becomes zero.
                string linkFile = Win32API.ReceiveString(lParam);
                int pos = linkFile.IndexOf('>');
                // Opening is queued on the dispatcher, so the message handler returns without
                // waiting for it.
                Dispatcher.BeginInvoke(new Func<Task>(async () =>
                {
                    if (pos < 0)
                        await OpenMedia(linkFile);
                    else
                    {
                        App.StartTime = TimeSpan.TryParse(linkFile.Substring(pos + 1), out TimeSpan time) ? time : TimeSpan.Zero;
                        await OpenMedia(linkFile.Substring(0, pos));
                    }
                }));

                handled = true;
            }

            // In auto mode a true result from CheckTheme marks the message handled.
            if (App.AutoMode && _Theme.CheckTheme(this, msg, lParam))
                handled = true;

            // After a DPI change the position slider is refitted and the natural-size state is
            // dropped.
            if (DpiHelper.DpiChanged == msg)
            {
                SliderSizeChange(true);
                isOriginal = false;
                handled = true;
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Offers a copy effect only when files are dragged.
        /// </summary>
        void VideoFile_DragOver(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effects = DragDropEffects.Copy;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
            e.Handled = true;
        }
        /// <summary>
        /// Accepts exactly one dropped file; a .lnk is resolved to its target before opening.
        /// </summary>
        async void VideoFile_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetData(DataFormats.FileDrop) is string[] fileList)
            {
                if (1 < fileList.Length)
                {
                    MsgBox.Show(this, Properties.Resources.E_Multi, Properties.Resources.AppName,
                            MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                string file = fileList[0];
                string ext = Path.GetExtension(file).ToLower();
                if (".lnk" == ext)
                {
                    file = ShortCut.GetLinkFile(file);
                }

                await OpenMedia(file);
            }
        }

        //--------------------------------------------------------

        public bool fileSelect(out string file)
        {
            // Starts in the last media folder, or My Videos if that is empty or gone; returns
            // false on cancel or on any exception.
            file = string.Empty;
            try
            {
                if (string.IsNullOrEmpty(_mediaPath) || !Directory.Exists(_mediaPath))
                {
                    _mediaPath = Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);
                }

                OpenFileDialog dlg = new OpenFileDialog
                {
                    InitialDirectory = _mediaPath,
                    Filter = MediaExtensions.Filter
                };
                if (dlg.ShowDialog() == false)
                    return (false);

                file = dlg.FileName;

                return true;
            }
            catch (Exception) { }
            return false;
        }

        public bool folderSelect(out string folder)
        {
            folder = string.Empty;
            // Same fallback to My Videos for the shortcut folder.
            if (string.IsNullOrEmpty(_shortcutF) || !Directory.Exists(_shortcutF))
                _shortcutF = Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);

            var dlg = new FolderOpenDialog
            {
                Title = Properties.Resources.M_Short,
                SelectedPath = _shortcutF,
            };
            if (FolderResult.OK != dlg.ShowDialog(this))
                return false;

            folder = dlg.SelectedPath;
            return true;
        }

        /// <summary>
        /// Timer callback with the position in milliseconds: moves the slider and updates the
        /// elapsed, remaining and title text; skipped during a hold or with no media. Example:
        /// length 5,400,000 ms and time 600,000 ms give "00:10:00", remaining "01:20:00" and the
        /// title "0:10:00 name (1:20:00) x 1.0".
        /// </summary>
        void slidertimer_Tick(long time)
        {
            if (isHoldUpdate)
                return;
            if (_dbTotalPos < 1)
                return;

            // The hold stays on while the slider moves so sliderPosition_ValueChanged does not
            // treat this as a user seek.
            isHoldUpdate = true;

            sliderPosition.Value = time;

            TimeSpan pos = TimeSpan.FromMilliseconds(sliderPosition.Value);
            TimeSpan tSpan = TimeSpan.FromMilliseconds(_dbTotalPos);
            TimeSpan rest = tSpan - pos;

            PlayTime2.Text = $"{rest:hh\\:mm\\:ss}";
            // Shows "Position" during the first half second.
            PlayTime1.Text = 0.5 < pos.TotalSeconds ? $"{pos:hh\\:mm\\:ss}" : "Position";

            string speedInfo = $"x {SpeedSlider:F1}";
            Title = $"{pos:h\\:mm\\:ss} {_videoName} ({tSpan - pos:h\\:mm\\:ss}) {speedInfo}";

            isHoldUpdate = false;
        }

        /// <summary>
        /// Opens new media: ignores empty or current paths, saves the outgoing file's state,
        /// resolves an .mvlc to its media, checks the extension, prepares music cover art, records
        /// the file and calls Start. The same-path check uses the path as given, before any .mvlc
        /// is resolved.
        /// </summary>
        async Task OpenMedia(string file)
        {
            if (string.IsNullOrEmpty(file))
                return;

            // 同じファイルを再度開くのは抑制することにした。
            if (_fileName.Equals(file, StringComparison.OrdinalIgnoreCase))
                return;

            Title = Properties.Resources.AppName;
            isFileChange = true;
            string ext = Path.GetExtension(file).ToLower();

            buttonScene.IsEnabled = false;
            _thumbImage.Cancel();
            if (isPlaying)
                mediaElement.Pause();
            // Runs before _fileName changes, so the outgoing file's position and scenes are saved.
            await UpdateScene();

            _mvlcFile = string.Empty;
            // An .mvlc is a saved play setting; its strPath replaces file and the extension is
            // taken again from the real media.
            bool mvlcMode = MediaExtensions.Mvlc.Contains(ext);
            if (mvlcMode)
            {
                var data = new PlayData();
                if (!Properties.Settings.Default.LoadMvlc(file, data))
                {
                    MsgBox.Show(this, $"{Properties.Resources.E_MVLC}\n{file}", Title,
                                MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                _mvlcFile = file;
                file = data.strPath;
                ext = Path.GetExtension(file).ToLower();
            }

            // Support is decided by the lower-cased extension alone.
            if (!MediaExtensions.isSupport(ext))
            {
                MsgBox.Show(this, Properties.Resources.E_Play, Title,
                            MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            isVideo = MediaExtensions.Video.Contains(ext);
            isMusic = MediaExtensions.Music.Contains(ext);
            if (isMusic)
            {
                // Music shows a 400 x 400 folder-style thumbnail, or the built-in music icon when
                // none is returned.
                imageElement.Source = await ImageExtractor.GetThumbnailAsync(file, 400, 400, ThumbnailType.Folder);
                if (imageElement.Source == null)
                {
                    imageElement.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/music.png"));
                }
            }

            _fileName = file;
            // Remembers this folder as the start folder of the next open dialog.
            _mediaPath = Path.GetDirectoryName(_fileName) ?? string.Empty;
            _videoName = Path.GetFileNameWithoutExtension(_fileName);

            // The recent list records the .mvlc when one was used, so choosing that entry goes
            // through the .mvlc again.
            Properties.Settings.Default.MRUManage.Update(mvlcMode?_mvlcFile:_fileName);

            Start();
        }

        /// <summary>
        /// Shows the cover image or the video view, then either opens the pending file
        /// (isFileChange) or resumes the current one, and sets the controls to the playing state.
        /// </summary>
        void Start()
        {
            if (isMusic)
            {
                imageElement.Visibility = Visibility.Visible;
                videoViewbox.Visibility = Visibility.Collapsed;
            }
            else
            {
                imageElement.Visibility = Visibility.Collapsed;
                videoViewbox.Visibility = Visibility.Visible;
            }

            if (isFileChange)
            {
                // The length stays zero until MediaLoaded supplies the new one, so the guarded
                // commands wait for it.
                _dbTotalPos = 0D;
                mediaElement.Open(_fileName);
            }
            else
                mediaElement.Start();

            sliderPosition.IsEnabled = true;

            buttonPlay.IsEnabled = true;
            buttonPlay.Visibility = Visibility.Collapsed;
            buttonPuse.Visibility = Visibility.Visible;
            buttonStop.IsEnabled = true;

            isPlaying = true;
            isPaused = false;

            UpdateTaskBar();
        }

        /// <summary>
        /// Hides both views, stops the player and shows the full length with the slider at zero and
        /// disabled; the hold keeps that reset from seeking.
        /// </summary>
        public void Stop()
        {
            imageElement.Visibility = Visibility.Collapsed;
            videoViewbox.Visibility = Visibility.Collapsed;

            mediaElement.Stop();

            TimeSpan tSpan = TimeSpan.FromMilliseconds(_dbTotalPos);

            Title = $"{_videoName} ({tSpan:h\\:mm\\:ss})";
            PlayTime1.Text = "Position";
            PlayTime2.Text = $"{tSpan:hh\\:mm\\:ss}";
            isHoldUpdate = true;
            sliderPosition.Value = 0;
            sliderPosition.IsEnabled = false;
            isHoldUpdate = false;

            buttonPlay.Visibility = Visibility.Visible;
            buttonPuse.Visibility = Visibility.Collapsed;
            buttonStop.IsEnabled = false;

            isPlaying = false;
            isPaused = false;

            UpdateTaskBar();
        }

        /// <summary>
        /// Ignored until media is loaded. From stopped it calls Start; otherwise it toggles pause
        /// and swaps the play and pause buttons. The slider's rate is applied again each time.
        /// </summary>
        void buttonPlay_Click(object sender, RoutedEventArgs e)
        {
            if (_dbTotalPos < 1)
                return;

            if (!isPlaying)
            {
                Start();
            }
            else
            {
                if (isPaused)
                {
                    mediaElement.Play();
                    isPaused = false;
                }
                else
                {
                    mediaElement.Pause();
                    isPaused = true;
                }

                buttonPuse.Visibility = (isPaused ? Visibility.Collapsed : Visibility.Visible);
                buttonPlay.Visibility = (isPaused ? Visibility.Visible : Visibility.Collapsed);
            }

            mediaElement.SpeedRatio = SpeedSlider;

            UpdateTaskBar();
        }

        void buttonStop_Click(object sender, RoutedEventArgs e)
            => Stop();

        /// <summary>
        /// Moves by second seconds; a jump landing before 0 or at or past the end is ignored, e.g.
        /// at 00:00:05 a 10 s back step gives -5000 ms and does nothing.
        /// </summary>
        async Task SkipTimeLine(int second)
        {
            if (_dbTotalPos < 1)
                return;

            TimeSpan time = mediaElement.Position + TimeSpan.FromSeconds(second);
            double dbPosition = time.TotalMilliseconds;
            if ((_dbTotalPos <= dbPosition) || (dbPosition < 0))
            {
                return;
            }

            await SceneSeek(time);
            // Updates the display now instead of waiting for the next timer tick.
            slidertimer_Tick((long)dbPosition);
        }

        /// <summary>
        /// Saves a player snapshot to App.CaptureFile, puts it on the clipboard and deletes the
        /// file; copying into a MemoryStream first lets the file be closed and deleted while the
        /// image keeps its data. Failures are ignored.
        /// </summary>
        void VideoCapture()
        {
            try
            {
                if (!mediaElement.TakeSnapshot(App.CaptureFile))
                    return;

                MemoryStream ms = new();
                BitmapImage image = new();

                using (FileStream fs = new FileStream(App.CaptureFile, FileMode.Open, FileAccess.Read))
                {
                    fs.CopyTo(ms);
                    ms.Position = 0;
                    image.BeginInit();
                    image.StreamSource = ms;
                    image.EndInit();
                }
                Clipboard.SetImage(image);

                File.Delete(App.CaptureFile);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// no is a Key value or -1. Digits become scene indexes, e.g. D3 or NumPad3 seeks to scene
        /// 3 when it exists. -1 adds a favorite at the current position once the thumbnail list is
        /// ready, then refreshes the taskbar times.
        /// </summary>
        async Task TimeLine(int no)
        {
            if (_dbTotalPos < 1)
                return;
            if (((int)Key.D0 <= no) && (no <= (int)Key.D9))
                no -= (int)Key.D0;
            else if (((int)Key.NumPad0 <= no) && (no <= (int)Key.NumPad9))
                no -= (int)Key.NumPad0;

            if (no < 0)
            {
                if (!thumbList.isReady(this))
                    return;
                await _thumbImage.Favorite(_fileName, mediaElement.Position);
                UpdateButton();
                return;
            }

            if (no < _thumbImage.vScene.Count)
            {
                mediaElement.Position = _thumbImage.vScene[no].time;
            }
        }

        /// <summary>
        /// サムネイルボタンの時間を更新する
        /// </summary>
        void UpdateButton()
        {
            // Index 0 is the play/pause button, so scene times fill buttons from index 1, stopping
            // at the last button.
            int idx = 1;
            foreach (var item in _thumbImage.vScene)
            {
                if (TaskbarItemInfo.ThumbButtonInfos.Count <= idx)
                    return;
                TaskbarItemInfo.ThumbButtonInfos[idx].Description = $"{item.time:hh\\:mm\\:ss}";
                idx++;
            }
        }

        /// <summary>
        /// 画面にフィッテングするようにサイズを変更する
        /// </summary>
        void SizeFitting()
        {
            // Needs loaded media with a known size that is not music.
            if ((_dbTotalPos < 1) || _original.IsEmpty || isMusic)
                return;

            // Second toggle: leaves maximize if the fit maximized the window, else puts back the
            // saved bounds.
            if (isOriginal)
            {
                if (WindowState == WindowState.Maximized)
                {
                    Restores_Click(this, new RoutedEventArgs());
                }
                else
                {
                    Left = _backRect.Left;
                    Top = _backRect.Top;
                    Width = _backRect.Width;
                    Height = _backRect.Height;
                }

                isOriginal = false;
            }
            else
            {
                // First toggle: remembers the bounds, then sizes the window to video plus frame on
                // the current monitor.
                _backRect = new Rect(Left, Top, Width, Height);

                //　こちらのモニターのdpi
                double nowDpi = Math.Max(DpiHelper.GetDisplayScaleFactor(Handle), SystemDpi);
                //　こちらのモニターの画面サイズ
                Rect screen = Libs.GetScreen(Handle);

                Libs.BorderSize(out int adjX, out int adjY, 2);
                // Frame size from BorderSize plus the natural video size.
                double width = adjX + _original.Width;
                double height = adjY + _original.Height;
                //  画面サイズをオーバーしていれば、Maximum状態でウィンドウを表示させる
                if ((screen.Width / nowDpi < width) || (screen.Height / nowDpi < height))
                {
                    Maximum_Click(this, new RoutedEventArgs());
                }
                else
                {
                    // Example with both scales 1.0, a 2560 x 1440 screen, a 1920 x 1080 video and
                    // a 16 x 40 frame: 1936 x 1120 fits, and Left = 312, Top = 160 center it. At
                    // scale 1.5 on a 1920 x 1080 screen, 1936 exceeds 1280, so the window
                    // maximizes instead.
                    width *= nowDpi;
                    height *= nowDpi;
                    Left = screen.Left / SystemDpi + (screen.Width / SystemDpi - width) / 2;
                    Top = screen.Top / SystemDpi + (screen.Height / SystemDpi - height) / 2;
                    Width = width;
                    Height = height;
                }

                isOriginal = true;

                // Shows the natural frame size, e.g. "1,920 x 1,080" with N0 formatting.
                string info = $"{_original.Width:N0} x {_original.Height:N0}";
                MsgBox.PopupTip(this, string.Format(Properties.Resources.T_Frame, info), PlacementMode.Center, 2000);
            }
        }

        /// <summary>
        /// Per-file player setup: the rate comes from the speed slider, mute and volume from the
        /// saved settings, and the natural size is reset.
        /// </summary>
        void MediaElement_MediaOpened(object? sender, EventArgs e)
        {
            if (!isFileChange)
                return;

            mediaElement.SpeedRatio = SpeedSlider;
            mediaElement.isMuted = Properties.Settings.Default.VolumeMute;
            mediaElement.Volume = Properties.Settings.Default.Volume;

            _original = Size.Empty;
            isOriginal = false;
        }

        /// <summary>
        /// Stores the length and sets the slider range; once per new file it also sets up the
        /// taskbar times, the start position and thumbnail generation; then it reads the natural
        /// video size.
        /// </summary>
        async void MediaElement_MediaLoaded(object? sender, EventArgs e)
        {
            _dbTotalPos = mediaElement.TotalMilliseconds;

            isHoldUpdate = true;
            sliderPosition.Maximum = _dbTotalPos;
            sliderPosition.Value = mediaElement.Position.TotalMilliseconds;
            isHoldUpdate = false;

            if (isFileChange)
            {
                List<long> vMark = new List<long>();
                // Search fills the saved position and marks for a known file; an unknown file is
                // added to the list.
                if (!Properties.Settings.Default.MovieList.Search(_fileName, out TimeSpan time, vMark))
                    Properties.Settings.Default.MovieList.Add(_fileName);

                // Default jump times split the length into seven parts: 70 minutes gives buttons
                // at 10, 20, up to 60 minutes. Saved marks replace them in order.
                double dWork = _dbTotalPos / 7;
                double dPosition = dWork;
                int idx = 0;
                foreach (var info in TaskbarItemInfo.ThumbButtonInfos)
                {
                    info.IsEnabled = true;
                    if (0 < idx)
                    {
                        double pos = dPosition;
                        if (idx <= vMark.Count)
                        {
                            // Marks are TimeSpan ticks; dividing by 10,000 gives milliseconds.
                            pos = vMark[idx - 1] / 10000;
                        }
                        info.Description = $"{TimeSpan.FromMilliseconds(pos):hh\\:mm\\:ss}";
                        dPosition += dWork;
                    }
                    idx++;
                }

                // Restart starts at zero, Ask asks and starts at zero on No, Continue keeps the
                // saved position, and any other style follows the Continue setting.
                switch (App.Playback)
                {
                    case PlayStyle.Restart:
                        time = TimeSpan.Zero;
                        break;
                    case PlayStyle.Ask:
                        if (MessageBoxResult.No == MsgBox.Show(this, Properties.Resources.M_Play,
                                        Properties.Resources.AppName,
                                        MessageBoxButton.YesNo, MessageBoxImage.Question))
                        {
                            time = TimeSpan.Zero;
                        }
                        break;
                    case PlayStyle.Continue:
                        break;
                    default:
                        if (!Properties.Settings.Default.Continue)
                            time = TimeSpan.Zero;
                        break;
                }

                // An explicit start time passed in with a copy-data message overrides the resume
                // choice made above, for this file only.
                if (TimeSpan.Zero < App.StartTime)
                    time = App.StartTime;
                // Cleared here whether or not it was used.
                App.StartTime = TimeSpan.Zero;

                // A saved position past the end starts from zero.
                if (mediaElement.TotalMilliseconds < time.TotalMilliseconds)
                    time = TimeSpan.Zero;

                mediaElement.Position = time;

                // Thumbnail generation is queued on the dispatcher, with the saved marks.
                await Dispatcher.BeginInvoke(new Func<Task>(async () =>
                {
                    await _thumbImage.Thumbnail(_fileName, vMark, 200, 26);
                }));

                // Cleared last, so this block runs once per opened file.
                isFileChange = false;
            }

            _original = mediaElement.OriginalSize();

            if (_original.IsEmpty)
                return;

            // Lowers the window's minimum size when the video is smaller.
            if (_original.Width < MinWidth)
                MinWidth = _original.Width;
            if (_original.Height < MinHeight)
                MinHeight = _original.Height;
        }

        void MediaElement_MediaEnded(object? sender, EventArgs e)
        {
            //既存のプレーヤー等では、EdnedはFailedを含んでいるようだが、
            //こちらのVLCの場合、1秒程度挟まないとFailedが発生してしまう。
            var timer = new DispatcherTimer()
            {
                Interval = TimeSpan.FromMilliseconds(1000),
            };

            timer.Start();
            timer.Tick += (s, e) =>
            {
                timer.Stop();

                // Start resumes the same file because isFileChange is false.
                Stop();

                if (Properties.Settings.Default.Repeat)
                    Start();
            };
        }

        /// <summary>
        /// Clears the title and length, tells the user whether the file is missing or just
        /// unplayable, then clears _fileName so OpenMedia will accept the same path again.
        /// </summary>
        void MediaElement_MediaFailed(object? sender, EventArgs e)
        {
            Title = Properties.Resources.AppName;
            _dbTotalPos = 0;

            if (!File.Exists(_fileName))
            {
                MsgBox.Show(this, $"{ControlLibrary.Properties.Resources.MR_E_NotF}\n{_fileName}", Title,
                    MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else
            {
                MsgBox.Show(this, $"{Properties.Resources.E_Play}\n{_fileName}", Title,
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }

            _fileName = string.Empty;
        }

        void buttonScene_Click(object sender, RoutedEventArgs e)
            => VideoScene();

        /// <summary>
        /// Opens the scene popup only when media is loaded.
        /// </summary>
        void VideoScene()
        {
            if (_dbTotalPos < 1)
                return;

            thumbList.PopupMenu(this);
        }

        /// <summary>
        /// Scene picked from the list: re-enables the slider (Stop disables it), seeks, refreshes
        /// the display and shows the right view again, because Stop hides both.
        /// </summary>
        async void thumbList_SceneChange(object sender, TimeSpan pos)
        {
            if (!sliderPosition.IsEnabled)
                sliderPosition.IsEnabled = true;

            await SceneSeek(pos);
            slidertimer_Tick((long)pos.TotalMilliseconds);

            if (isMusic)
            {
                imageElement.Visibility = Visibility.Visible;
                videoViewbox.Visibility = Visibility.Collapsed;
            }
            else
            {
                imageElement.Visibility = Visibility.Collapsed;
                videoViewbox.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Seeks under a hold. From stopped it plays for 100 ms, pauses and then sets the position,
        /// leaving the state playing and paused with Stop enabled. The hold lasts another 100 ms,
        /// so timer ticks during the seek are dropped.
        /// </summary>
        async Task SceneSeek(TimeSpan time)
        {
            isHoldUpdate = true;
            if (isPlaying)
            {
                mediaElement.Position = time;
            }
            else
            {
                mediaElement.Play();
                await Task.Delay(100);
                mediaElement.Pause();
                mediaElement.Position = time;
                buttonStop.IsEnabled = true;
                isPlaying = true;
                isPaused = true;
            }

            await Task.Delay(100);
            isHoldUpdate = false;
        }

        /// <summary>
        /// Settings dialog. On OK it may open the chosen file (not in mvlc mode) and updates the
        /// shortcut folder and topmost state; when ShortCut is positive and the media exists, it
        /// writes an .mvlc shortcut.
        /// </summary>
        async Task Setting()
        {
            var dlg = new SettingDlg()
            {
                VideoFile = isPlaying? _fileName : _mediaPath,
                ShortCutF = _shortcutF,
                Owner = this, 
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            if (dlg.ShowDialog() == false)
                return;

            if (!App.MvlcMode)
                await OpenMedia(dlg.VideoFile);

            _shortcutF = dlg.ShortCutF;

            Topmost = Properties.Settings.Default.TopMost;

            if ((0 < Properties.Settings.Default.ShortCut) && File.Exists(_fileName))
            {
                string outFolder = _shortcutF;
                // Output folder: 1 the desktop, 2 the media's own folder, any other positive value
                // the chosen shortcut folder.
                switch (Properties.Settings.Default.ShortCut)
                {
                    case 1:
                        outFolder = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                        break;
                    case 2:
                        outFolder = Path.GetDirectoryName(_fileName)??string.Empty;
                        break;
                }

                string ext = Path.GetExtension(dlg.VideoFile).ToLower();
                // A chosen .mvlc is copied to the output folder instead, unless it is already
                // there; copy errors are ignored.
                if (MediaExtensions.Mvlc.Contains(ext))
                {
                    try
                    {
                        string temp = Path.Combine(outFolder, Path.GetFileName(dlg.VideoFile)??"");
                        if (temp.Equals(dlg.VideoFile, StringComparison.OrdinalIgnoreCase))
                            return;
                        File.Copy(dlg.VideoFile, temp, true);
                    }
                    catch { }
                    return;
                }

                // Example: with ShortCut 2 and media trip.mp4 in a Movies folder, Movies\trip.mvlc
                // is written.
                string outFile = Path.Combine(outFolder, $"{Path.GetFileNameWithoutExtension(_fileName)}.mvlc");

                // State is refreshed first, so the file holds the current window, speed and
                // position.
                UpdateData();
                await UpdateScene();
                Properties.Settings.Default.SaveSetting(outFile, _fileName);
            }
        }

        /// <summary>
        /// Button 0 shows the icon at x = 0 and "Play" when stopped or paused, and the icon at x =
        /// 16 and "Pause" while playing.
        /// </summary>
        void UpdateTaskBar()
        {
            var bitmap = new BitmapImage(new Uri("pack://application:,,,/Resources/toolbarBtn.png"));

            var thumb = TaskbarItemInfo.ThumbButtonInfos[0];
            thumb.ImageSource = new CroppedBitmap(bitmap, new Int32Rect((!isPlaying || isPaused) ? 0 : 16, 0, 16, 16));
            thumb.Description = ((!isPlaying || isPaused) ? "Play" : "Pause");
        }

        //--
        void Repeat_MouseDown(object sender, MouseButtonEventArgs e) 
            => chkRepeat.IsChecked = !chkRepeat.IsChecked;

        /// <summary>
        /// Clicking the volume label toggles mute.
        /// </summary>
        async void textVolume_MouseDown(object sender, MouseButtonEventArgs e) 
            => await MutedChange();

        /// <summary>
        /// Toggles the stored mute flag, applies it to the player, waits 100 ms and then updates
        /// the volume controls.
        /// </summary>
        async Task MutedChange()
        {
            Properties.Settings.Default.VolumeMute = !Properties.Settings.Default.VolumeMute;
            mediaElement.isMuted = Properties.Settings.Default.VolumeMute;
            await Task.Delay(100);

            MutedStyle();
        }

        /// <summary>
        /// When muted it hides the volume slider, shows the icon in red and sets the unmute tip;
        /// the position slider is refitted after the bar changes.
        /// </summary>
        void MutedStyle()
        {
            bool mute = Properties.Settings.Default.VolumeMute;
            sliderVolume.Visibility = mute? Visibility.Collapsed : Visibility.Visible;
            volume.Foreground = new SolidColorBrush(mute? Colors.Red : Colors.White);
            volume.ToolTip = (mute) ? Properties.Resources.T_Unmute : Properties.Resources.T_Mute;
            
            SliderSizeChange();
        }

        void sliderVolume_ValueChanged(object? sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Ignored until the player exists; it applies the stored volume rather than
            // e.NewValue.
            if (mediaElement.MP == null)
                return;

            mediaElement.Volume = Properties.Settings.Default.Volume;
            sliderVolume.ToolTip = sliderVolumeTip();
        }

        string sliderVolumeTip()
            => string.Format(Properties.Resources.T_Volum, Properties.Settings.Default.Volume);

        /// <summary>
        /// A click on the label shows or hides the speed slider; while it is hidden, the label
        /// itself shows the rate.
        /// </summary>
        void speedText_MouseDown(object sender, MouseButtonEventArgs e)
        {
            isSpeedDisp = !isSpeedDisp;
            sliderSpeedRatio.Visibility = isSpeedDisp? Visibility.Visible : Visibility.Collapsed;

            SpeedRateDisp();
            SliderSizeChange();
        }

        /// <summary>
        /// Gives "Speed x 1.5" while the slider is hidden, just "Speed" while it is shown.
        /// </summary>
        void SpeedRateDisp()
        {
            string speedInfo = "Speed";
            if (!isSpeedDisp)
                speedInfo += $" x {SpeedSlider:F1}";
            speed.Text = speedInfo;

            speed.ToolTip = sliderSpeedRatioTip();
        }

        /// <summary>
        /// D and U step by 0.1 below 1 and by 0.5 above; from exactly 1, D gives 0.9 and U gives
        /// 1.5. Any other key, here N, resets to 1. The setter clamps anything at or below 0.1.
        /// </summary>
        void ChangeSpeed(Key key)
        {
            float fSpeed = SpeedSlider;
            switch (key)
            {
                case Key.D:
                    fSpeed -= fSpeed <= 1 ?  0.1f : 0.5f;
                    break;

                case Key.U:
                    fSpeed += fSpeed < 1 ? 0.1f : 0.5f;
                    break;
                
                default:
                    fSpeed = 1;
                    break;
            }
            if (SpeedSlider != fSpeed)
                SpeedSlider = fSpeed;

            SpeedRateDisp();
        }

        /// <summary>
        /// Applies the rate unless a hold is on, which covers a speed-slider drag as well as any
        /// position hold.
        /// </summary>
        void sliderSpeedRatio_ValueChanged(object? sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (isHoldUpdate)
                return;

            mediaElement.SpeedRatio = SpeedSlider;
            speed.ToolTip = sliderSpeedRatioTip();
        }

        /// <summary>
        /// During the drag the shared hold also freezes the position display; the rate is applied
        /// once, on release.
        /// </summary>
        void sliderSpeedRatio_DragStarted(object sender, DragStartedEventArgs e)
        {
            isHoldUpdate = true;
        }

        void sliderSpeedRatio_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            isHoldUpdate = false;

            mediaElement.SpeedRatio = SpeedSlider;
            speed.ToolTip = sliderSpeedRatioTip();
        }

        string sliderSpeedRatioTip()
            => string.Format(Properties.Resources.T_Speed, SpeedSlider);

        /// <summary>
        /// A click on the label shows or hides the position slider.
        /// </summary>
        void positionText_MouseDown(object sender, MouseButtonEventArgs e)
        {
            isPositionDisp = !isPositionDisp;
            sliderPosition.Visibility = isPositionDisp? Visibility.Visible : Visibility.Collapsed;
            SliderSizeChange();
        }

        /// <summary>
        /// Stretches the position slider to fill the bar up to the remaining-time text; skipped
        /// while it is hidden or the expander is collapsed. With delay a one-shot 200 ms timer
        /// measures later; otherwise it measures now.
        /// </summary>
        void SliderSizeChange(bool delay = true)
        {
            if (!isPositionDisp || !expVideo.IsExpanded)
                return;

            const double offset = 36;
            const double timeSpace = 200;

            var dpi = Libs.GetDpi(Handle);
            // Ratio of this monitor's scale to the primary scale; 1 on the primary monitor.
            var rate = dpi.DpiScaleX / SystemDpi;

            if (delay)
            {
                var timer = new DispatcherTimer()
                {
                    Interval = TimeSpan.FromMilliseconds(timeSpace),
                };
                timer.Start();
                timer.Tick += (object? s, EventArgs e) =>
                {
                    timer.Stop();
                    FitSlider();
                };
            }
            else
                FitSlider();

            void FitSlider()
            {
                // Width = window width - (slider left + (time text width + 36) * rate), then
                // divided by rate; e.g. 1000 - (150 + 96) = 754 at rate 1. A result under 100
                // leaves the width unchanged.
                double visual = (PlayTime2.ActualWidth + offset) * rate;
                var area = sliderPosition.TranslatePoint(new(0, 0), this);
                double width = ActualWidth - (area.X + visual);
                if (width < 100)
                    return;
                sliderPosition.Width = width / rate;
            }
        }

        /// <summary>
        /// シークバーを移動する（通常の再生に戻る事が前提）
        /// </summary>
        async void sliderPosition_ValueChanged(object? sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // A click or key change on the slider seeks to the new value; moves made by code and
            // drags run under a hold and are skipped.
            if (isHoldUpdate)
                return;
            if (_dbTotalPos < 1)
                return;

            TimeSpan time = TimeSpan.FromMilliseconds(sliderPosition.Value);
            await SceneSeek(time);
            slidertimer_Tick((long)sliderPosition.Value);
        }

        /// <summary>
        /// Pauses a playing file during the drag; the hold blocks seeks for every value in between.
        /// </summary>
        void sliderPosition_DragStarted(object sender, DragStartedEventArgs e)
        {
            isHoldUpdate = true;

            if (isPlaying && !isPaused)
                mediaElement.Pause();
        }

        /// <summary>
        /// Seeks once to the final value and resumes if the file was playing before the drag.
        /// </summary>
        async void sliderPosition_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            isHoldUpdate = false;

            TimeSpan time = TimeSpan.FromMilliseconds(sliderPosition.Value);
            await SceneSeek(time);
            slidertimer_Tick((long)sliderPosition.Value);

            if (isPlaying && !isPaused)
                mediaElement.Play();
        }

        /// <summary>
        /// Shows the preview tip and places it for the time under the cursor, using the slider
        /// width and the length.
        /// </summary>
        void sliderPosition_MouseMove(object sender, MouseEventArgs e)
        {
            if (!floatingTip.IsOpen)
                floatingTip.IsOpen = true;

            Point point = e.GetPosition(sliderPosition);
            floatingTip.SetScene(point, sliderPosition.Width, _dbTotalPos, SystemDpi);
        }

        void sliderPosition_MouseLeave(object sender, MouseEventArgs e)
            => floatingTip.IsOpen = false;
        //----

        void expVideo_Expanded(object sender, RoutedEventArgs e)
            => SliderSizeChange(true);

        /// <summary>
        /// Does nothing; the slider keeps its width, and SliderSizeChange returns early until the
        /// expander opens again.
        /// </summary>
        void expVideo_Collapsed(object sender, RoutedEventArgs e)
        {
        }
    }
}
