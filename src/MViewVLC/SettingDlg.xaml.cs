/*
 * Shows and edits the player settings: the file to open, the shortcut placement, and the top-most,
 * continue and repeat flags. The constructor copies Settings.Default into the controls. The Loaded
 * handler applies the theme, hooks the window procedure and fills the file combo from the stored
 * MRU list. OK checks the inputs first, then writes the flags, the shortcut choice and the edited
 * MRU list back, and sets DialogResult. The two converters colour each MRU entry and give it an
 * icon.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Input;
using System.IO;
using System.Windows.Media;
using System.Windows.Data;
using View = MViewVLC.Properties;
using Resource = ControlLibrary.Properties.Resources;
using Color = ControlLibrary.ColorTheme;
using Lib = ControlLibrary.Libs;
using Win = ControlLibrary.Win32API;

namespace MViewVLC
{
    public partial class SettingDlg : Window
    {
        // プロパティ
        private nint Handle
        {
            // A new interop helper is made on each read. It yields the HWND, which is zero until
            // the window's source exists.
            get { return new WindowInteropHelper(this).Handle; }
        }
        private ContextMenu? SystemMenu
        {
            // Null when the "systemMenu" resource is missing or is not a ContextMenu.
            // ShowContextMenu then does nothing.
            get { return this.Resources["systemMenu"] as ContextMenu; }
        }

        // 画面出力用
        public string VideoFile = string.Empty;
        /// <summary>
        /// Values placed in these two fields are shown once the window loads. OK overwrites them
        /// with the edited text.
        /// </summary>
        public string ShortCutF = string.Empty;
        public ObservableCollection<ControlLibrary.MRUFile> MRUList { get; private set; } = new ObservableCollection<ControlLibrary.MRUFile>();

        // テーマ対応
        private Color _Theme = new Color();

        // コンストラクタ
        public SettingDlg()
        {
            InitializeComponent();
            Loaded += SettingDlg_Loaded;

            Title = View.Resources.D_Title;
            // In MvlcMode the file cannot be changed, so both the combo and its browse button are
            // disabled.
            this.cmbFile.IsEnabled = !App.MvlcMode;
            this.btnFile.IsEnabled = !App.MvlcMode;
            // ShortCut is a 0–3 code: 0 means off, 1 is radDesk, 2 is radSame, 3 is radAnys.
            this.chkShort.IsChecked = 0 < View.Settings.Default.ShortCut;
            this.chkDisp.IsChecked = View.Settings.Default.TopMost;
            this.chkCont.IsChecked = View.Settings.Default.Continue;
            this.chkRepy.IsChecked = View.Settings.Default.Repeat;
            bool fShort = true;
            // Any value outside 0–2 falls to the default case and selects radAnys. Only 0 turns
            // the shortcut group off.
            switch (View.Settings.Default.ShortCut)
            {
                case (0): fShort = false; radDesk.IsChecked = true; radSame.IsChecked = false; radAnys.IsChecked = false; break;
                case (1): radDesk.IsChecked = true; radSame.IsChecked = false; radAnys.IsChecked = false; break;
                case (2): radDesk.IsChecked = false; radSame.IsChecked = true; radAnys.IsChecked = false; break;
                case (3):
                default: radDesk.IsChecked = false; radSame.IsChecked = false; radAnys.IsChecked = true; break;
            }
            grpShort.IsEnabled = fShort;
            if (fShort)
            {
                // Enables the folder box and its button only if radAnys is selected.
                radShortCut_Click(this, new RoutedEventArgs());
            }
        }

        // イベント設定
        private async void SettingDlg_Loaded(object sender, RoutedEventArgs e)
        {
            // テーマ設定
            _Theme.Setup(this, App.DarkMode, App.AutoMode, true);

            // テーマ変更：その他
            HwndSource.FromHwnd(Handle)!.AddHook(WndProc);

            // Mru 読込
            foreach (var file in await View.Settings.Default.MRUManage.Update())
            {
                // Update is awaited, so the combo stays empty until the stored MRU entries arrive.
                MRUList.Add(file);
            }

            // 表示更新
            cmbFile.ItemsSource = MRUList;
            if (!string.IsNullOrEmpty(VideoFile))
            {
                // The selection is set from the list first. Text is then assigned anyway, so a
                // file not in the list still shows in the editable box.
                cmbFile.SelectedValue = VideoFile;
            }
            cmbFile.Text = VideoFile;
            this.txtFolder.Text = ShortCutF;
        }

        // ウインドウ移動
        private void Move_Click(object sender, RoutedEventArgs e)
        {
            // Starts the same window move as the system Move command, so the window can be dragged
            // or moved with the keyboard.
            Win.SendMessage(Handle, Win.WM_SYSCOMMAND, Win.SC_MOVE, IntPtr.Zero);
        }

        // Version & Manual
        private void Version_Click(object sender, RoutedEventArgs e)
        {
            App.AboutDlg(Handle);
        }

        // 終了
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        // ポップアップメニューの表示位置を変更
        public CustomPopupPlacement[] placePopup(Size popupSize, Size targetSize, Point offset)
        {
            // Has the CustomPopupPlacementCallback shape and ignores the sizes. One placement is
            // returned, which puts the popup's top-left at the target's top-left.
            return new CustomPopupPlacement[] {
                new CustomPopupPlacement(new Point(0, 0), PopupPrimaryAxis.Vertical) };
        }
        private void ShowContextMenu()
        {
            if (this.SystemMenu == null)
            {
                return;
            }
            this.SystemMenu.PlacementTarget = this;
            this.SystemMenu.IsOpen = true;
        }
        // メニュー表示
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // While Alt is held, WPF reports the key as a system key, so Space is read from
            // SystemKey. The check needs Alt alone; Alt+Shift+Space does not match.
            if ((Keyboard.Modifiers == ModifierKeys.Alt) && (e.SystemKey == Key.Space))
            {
                ShowContextMenu();
                e.Handled = true;
                return;
            }

            base.OnKeyDown(e);
        }
        // モード変更のハンドル
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // ハンドルは Window に伝達し、処理済みとする
            Win.SystemMenu(ShowContextMenu, msg, wParam, ref handled);

            // テーマ管理
            if (App.AutoMode && _Theme.CheckTheme(this, msg, lParam, true))
            {
                // Clearing ItemsSource and setting it back makes the combo rebuild its items, so
                // ItemColor runs again and picks up the new theme's CbTextBrush.
                cmbFile.ItemsSource = null;
                cmbFile.ItemsSource = MRUList;
                handled = true;
            }

            // Zero is returned in every case. Only the handled flag tells WPF whether the message
            // was consumed.
            return IntPtr.Zero;
        }


        // ショートカット選択
        private void ChkShort_Click(object sender, RoutedEventArgs e)
        {
            bool fEnable = this.chkShort.IsChecked == true;
            this.grpShort.IsEnabled = fEnable;
            if (fEnable)
            {
                // Turning the group back on re-derives the folder controls' state from the current
                // radio choice.
                radShortCut_Click(this, new RoutedEventArgs());
            }
        }
        private void radShortCut_Click(object sender, RoutedEventArgs e)
        {
            bool fEnable = this.radAnys.IsChecked == true;
            this.txtFolder.IsEnabled = fEnable;
            this.btnFolder.IsEnabled = fEnable;
        }

        private async void fileButton_Click(object sender, RoutedEventArgs e)
        {
            // Returns without change when the main window is not a MainWindow or when the file
            // selection fails.
            if (App.Current.MainWindow is not MainWindow main || !main.fileSelect(out var sFN))
            {
                return;
            }

            // The new entry is appended to the end of the local list only; it reaches the stored
            // MRU list through the list check in okButton_Click.
            var mruFile = new ControlLibrary.MRUFile { file = sFN };
            // The tooltip is built before the entry is added. The error text is passed in for
            // SceneTip to use.
            mruFile.tip = await FileThumbnail.ThumbnailImage.SceneTip(sFN, App.WorkPath, 
                Resource.MR_E_NotF,false, 200, 136);
            MRUList.Add(mruFile);
            this.cmbFile.Text = mruFile.file;
            this.cmbFile.ToolTip = mruFile.tip;
        }
        private void folderButton_Click(object sender, RoutedEventArgs e)
        {
            if (App.Current.MainWindow is not MainWindow main ||
                (!main.folderSelect(out var sFolder)))
            {
                return;
            }
            this.txtFolder.Text = sFolder;
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            // The typed text must name an existing file. If it does not, nothing is saved and the
            // dialog stays open.
            if (!File.Exists(this.cmbFile.Text))
            {
                ControlLibrary.MsgBox.Show(this, Resource.MR_E_NotF + "\n" + this.cmbFile.Text,
                    View.Resources.AppName, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            this.VideoFile = this.cmbFile.Text;
            this.ShortCutF = this.txtFolder.Text;
            // The folder check only applies to choice 3. It comes before any setting is changed,
            // so a rejected save leaves Settings.Default as it was.
            if (chkShort.IsChecked == true && radAnys.IsChecked == true && !Directory.Exists(ShortCutF))
            {
                ControlLibrary.MsgBox.Show(this, View.Resources.E_Folder + "\n" + ShortCutF,
                    View.Resources.AppName, MessageBoxButton.OK, MessageBoxImage.Warning);
                this.txtFolder.Focus();
                return;
            }
            View.Settings.Default.TopMost = this.chkDisp.IsChecked == true;
            View.Settings.Default.Continue = this.chkCont.IsChecked == true;
            View.Settings.Default.Repeat = this.chkRepy.IsChecked == true;
            // Starts from 0, so an unchecked box saves 0. A checked box with no radio selected
            // also saves 0. Example: checked with radSame selected saves 2.
            View.Settings.Default.ShortCut = 0;
            if (chkShort.IsChecked == true)
            {
                if (radDesk.IsChecked == true)
                {
                    View.Settings.Default.ShortCut = 1;
                }
                else if (radSame.IsChecked == true)
                {
                    View.Settings.Default.ShortCut = 2;
                }
                else if (radAnys.IsChecked == true)
                {
                    View.Settings.Default.ShortCut = 3;
                }
            }

            // Mru 反映
            if (!View.Settings.Default.MRUManage.MRUList.SequenceEqual(MRUList.Select(m => m.file)))
            {
                List<string> listFile = new List<string>();
                foreach (var file in MRUList)
                {
                    listFile.Add(file.file);
                }
                View.Settings.Default.MRUManage.Merge(listFile);
            }

            // 終了
            this.DialogResult = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void DeleteMRUList_Click(object sender, RoutedEventArgs e)
        {
            // The delete control sits inside an item template. Walking up to its ComboBoxItem
            // gives the MRUFile shown in that row.
            if (Lib.FindAncestor<ComboBoxItem>(sender as FrameworkElement)
                .Content is not ControlLibrary.MRUFile mru)
            {
                return;
            }
            var index = MRUList.IndexOf(mru);
            // Because MRUList is observable, the combo drops the row at once. The stored list
            // changes only when OK merges it.
            MRUList.RemoveAt(index);
        }

        private void cmbFile_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The tooltip is cleared first, so it is left empty when the selection is not an
            // MRUFile.
            cmbFile.ToolTip = null;
            if (cmbFile.SelectedItem is not ControlLibrary.MRUFile mru)
            {
                return;
            }
            cmbFile.ToolTip = mru.tip;
        }
    }

    // Mru ListCombo の着色
    public class ItemColor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // An entry whose tip is a string is drawn red. Any other entry uses the application's
            // CbTextBrush, which is looked up again on each call.
            return ((value as ControlLibrary.MRUFile)?.tip is string) ? Brushes.Red :
                (Brush)Application.Current.Resources["CbTextBrush"];
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Both converters are one-way only. A two-way binding that writes back would get
            // NotSupportedException.
            throw new NotSupportedException();
        }
    }

    // Mru ListCombo のアイコン出力
    public class ItemIcon : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The file path, or null when the value is not an MRUFile, is passed to
            // MruManage.IconImage. The image source from that call is what gets bound.
            return ControlLibrary.MruManage.IconImage((value as ControlLibrary.MRUFile)?.file).Source;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
