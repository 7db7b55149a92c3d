/*
 * Parses the command line into static flags, sets the UI culture, loads settings and asks
 * CurrentApp, keyed by MxKey, whether startup may continue, then builds the service container and
 * shows MainWindow. Other code reads the static properties filled in here, such as Playback,
 * SecretMode, AutoMode, StartTime, argName and WorkPath, so they hold parsed values only after
 * OnStartup has run. OnExit closes the instance check, disposes the services, clears the jump list
 * in secret mode and deletes the capture file. MediaExtensions lists the accepted extensions and
 * builds the open-file dialog filter from them.
 */
using System;
using System.IO;
using System.Windows;
using ControlLibrary;
using Microsoft.Extensions.DependencyInjection;
namespace MViewVLC
{
	/// <summary>App.xaml の相互作用ロジック</summary>
	public partial class App : Application
	{
		const string AppID = "MelvoLia.MViewVLC.v1";

		CurrentApp _currentApp = new CurrentApp();
		/// <summary>
		/// Secret mode appends "Secret" to the key, so secret and normal instances are checked
		/// under different keys.
		/// </summary>
		string MxKey=>"MELVOLIA.MViewVLC" + (SecretMode ? "Secret" : "");

		public App():base(){}
		public static string argName { get; private set; } = string.Empty;
		public static TimeSpan StartTime { get; set; } = TimeSpan.Zero;
		/// <summary>
		/// The default combines all three flags, but /top, /chk or /lst replaces it with that
		/// single flag.
		/// </summary>
		public static PlayStyle Playback { get; private set; } = PlayStyle.LIST | PlayStyle.TOP | PlayStyle.CHECK;
		public static ServiceProvider? Services { get; private set; }
		public static string WorkPath { get; private set; } = string.Empty;
		public static string CaptureFile { get; private set; } = string.Empty;
		public static bool MvlcMode { get; private set; } = false;
		public static bool SecretMode { get; private set; } = false;
		public static bool DarkMode { get; private set; } = true;
		public static bool AutoMode { get; private set; } = false;
		public static VersionInfo VerInfo { get;private set; }= new VersionInfo(System.Reflection.Assembly.GetExecutingAssembly());

		protected override void OnStartup(StartupEventArgs e)
		{
			Win32API.SetProcessDpiAwarenessContext(Win32API.DPI_AWARENESS_CONTEXT_PER_MONITOR_AWARE_V2);
			base.OnStartup(e);
			LibVLCSharp.Shared.Core.Initialize();
			WorkPath = AssemblyData.GetFilePath(System.Reflection.Assembly.GetExecutingAssembly(),string.Empty);
			var language = string.Empty;
			var InFile = string.Empty;
			var Start = string.Empty;
			var isDoc = false;
			// Switches are matched case-insensitively, and continue skips file handling for them.
			// After /doc, the next non-switch argument becomes the input file. "/t:" sets the
			// start text, and any other argument overwrites InFile, so the last one wins. For
			// example, "/doc a.mp4 /t:00:01:30" gives InFile "a.mp4" and Start "00:01:30".
			foreach (var arg in e.Args)
			{
				switch (arg.ToLower()) {
					case "/top":Playback = PlayStyle.TOP;continue;
					case "/chk":Playback=PlayStyle.CHECK;continue;
					case "/lst": Playback=PlayStyle.LIST;continue;
					case "/sec":SecretMode = true;continue;
					case "/doc": isDoc = true; continue;
					case "/ja": language = "ja-JP"; continue;
					case "/en": language = "en-US";continue;
					// Auto mode forces DarkMode off.
					case "/auto":AutoMode = true;DarkMode=false;continue;
					default: break;
				}
				if (isDoc) {
					InFile = arg;
					isDoc = false;
				}
				else if (arg.StartsWith("/t:",StringComparison.OrdinalIgnoreCase)) {
					Start = arg.Substring(3);
				}
				else {
					InFile = arg;
				}
			}
			MViewVLC.Properties.Resources.Culture = Lang.SetCultureInfo(language);
			// argName and MvlcMode are set only when the file exists; the ".mvlc" check ignores
			// case.
			if (File.Exists(InFile)) {
				MvlcMode = InFile.EndsWith(".mvlc", StringComparison.OrdinalIgnoreCase);
				argName = InFile;
			}
			MViewVLC.Properties.Settings.Default.LoadSetting();
			var isJump = true;
			if (MViewVLC.Properties.Settings.Default.SingleMode) {
				// The input file and start text, joined by ">", go to CheckCurrent; if it returns
				// false, the app shuts down before any window is created.
				if (!_currentApp.CheckCurrent(MxKey, InFile+">"+Start, true)) {
					Shutdown();
					return;
				}
			}
			else isJump= _currentApp.CheckCurrent(MxKey, "")||SecretMode;
			ColorTheme.DllHook(DarkMode, AutoMode);
			JumpAPI.CreateJumpList(AppID);
			if (isJump)
			{
				JumpAPI.ClearJumpList(AppID);
			}
			CaptureFile=Path.Combine(WorkPath, "capture.png");
			if (!string.IsNullOrEmpty(Start)) { 
				// Text that cannot be parsed falls back to zero; "00:01:30" becomes 90 seconds.
				StartTime=TimeSpan.TryParse(Start, out var t)?t:TimeSpan.Zero;
			}
			var services = new ServiceCollection();
			services.AddSingleton<VLCLibHelper.IPlaybackService, VLCLibHelper.PlaybackService>();
			Services = services.BuildServiceProvider();
			VideoLibrary.ThumbnailExtractor.SetFFmpegPath(System.IO.Path.Combine(AppContext.BaseDirectory, "ffmpeg"));
			new MainWindow().Show();
		}
		/// <summary>
		/// The steps after the await run once disposal of the service provider completes.
		/// </summary>
		protected override async void OnExit(ExitEventArgs e) {
			_currentApp.Close();
			if (Services != null)
			{
				await Services.DisposeAsync();
			}
			else
			{
				Services?.Dispose();
			}
			if(SecretMode)JumpAPI.ClearJumpList(AppID);
			ColorTheme.DllFree();
			if (File.Exists(CaptureFile))
			{
				File.Delete(CaptureFile);
			}
			base.OnExit(e);
		}
		/// <summary>
		/// The link name, batch file, description, icon index and arguments differ between secret
		/// and normal mode. With secret and auto on, the arguments are "/sec /auto"; with both off,
		/// they are a single space. LCID 1041 marks Japanese.
		/// </summary>
		public static void SendToFile(bool del, Window win)
		{
			Libs.SendToFile(new Libs.ShortData()
			{
				appName = MViewVLC.Properties.Resources.AppName,
				linkFile = SecretMode
						? MViewVLC.Properties.Resources.AppName + "_.lnk"
						: MViewVLC.Properties.Resources.AppName + ".lnk",
				batchFile = Path.Combine(WorkPath,
						SecretMode
						? "SecretMode.cmd"
						: "NormalMode.cmd"),
				description = SecretMode ? "Secret Mode" : "Normal Mode",
				argment = (SecretMode ? "/sec" : "") + " " + (AutoMode ? "/auto" : ""),
				japan = (MViewVLC.Properties.Resources.Culture.LCID == 1041),
				iconNo = SecretMode ? 1 : 0
			},null, del, win);
		}
		/// <summary>
		/// Fills the shared VerInfo each time before showing the modal dialog owned by hwnd.
		/// </summary>
		public static void AboutDlg(nint hwnd) {
			VerInfo.Title = MViewVLC.Properties.Resources.AppName + " Version " + VerInfo.VersionStr;
			VerInfo.VectorUrl = "https://www.vector.co.jp/soft/winnt/art/se527130.html";
			VerInfo.Copyright = "Copyright 2024-2026.";
			VerInfo.IconImage = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Resources/MViewVLC.ico"));
			VerInfo.DarkMode = DarkMode;
			VerInfo.AutoMode = AutoMode;
			new AboutDialog(VerInfo).ShowDialog(hwnd);
		}
	}
	internal class MediaExtensions
	{
		public static readonly string[] Video = [".mp4", ".wmv", ".avi", ".flv", ".mpg", ".mpeg",".mkv",".m2ts"];
		public static readonly string[] Music = [".mp3", ".wma", ".wav"];
		public static readonly string[] Mvlc = [ ".mvlc", ".mvap"];
		/// <summary>
		/// Matching is exact and case-sensitive and includes the dot, so ".MP4" is not accepted.
		/// </summary>
		public static bool isSupport(string ext) => 0 <= Array.IndexOf(Video,ext) ||
									 0 <= Array.IndexOf(Music, ext) ||
									 0 <= Array.IndexOf(Mvlc, ext);
		public static string Filter {
			get {
				string allExts = string.Empty;
				foreach (string f in Video) allExts += "*"+f + ";";
				allExts = allExts.TrimEnd(';');
				string mus = string.Empty;
				foreach (string f in Music) mus += "*" + f + ";";
				mus = mus.TrimEnd(';');
				string mvs = string.Empty;
				foreach (string f in Mvlc) mvs += "*" + f + ";";
				mvs = mvs.TrimEnd(';');
				// Each pattern group is joined with ";", for example "*.mp3;*.wma;*.wav". The
				// filter has four label|pattern pairs, and the first combines every extension.
				return $"All Media Files|{allExts};{mus};{mvs}|"+
					$"Video Files({allExts})|{allExts}|"+
					$"Music Files({mus})|{mus}|" +
					$"Mvlc Files({mvs})|{mvs}";
			}
		}
	}
}
