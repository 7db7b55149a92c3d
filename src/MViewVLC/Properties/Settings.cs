/*
 * Keeps the player's settings and playlist as XML, either in a settings file in App.WorkPath or,
 * on export, in a .mvlc file the caller names. One shared Settings instance holds the values.
 * Volume, Repeat and ControlBar raise change notifications through SetProperty; the other
 * properties are plain. SaveSetting and LoadSetting wrap Save and Load in a named mutex, so
 * processes take turns on the file. Load sets up MRUManage before it reads, so the playlist parsed
 * from the file can fill the MRU list afterwards.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Threading;
using ControlLibrary;

namespace MViewVLC.Properties
{
    sealed class Settings : ViewModelBase
    {
        /// <summary>
        /// Name of a system-wide mutex, so every process that uses this name waits on the same lock
        /// while saving or loading.
        /// </summary>
        const string SettingKey = "MELVOLIA.MViewVLCSetting";
        /// <summary>
        /// Caps the MRU list: it is passed both to MRUManage.Initialize and to MovieList.Save on a
        /// normal (non-export) save.
        /// </summary>
        const int MRUCount = 20;
        static Settings defaultInstance = new Settings();
        /// <summary>
        /// Starts as an empty Version and is replaced only when the file has a Version element that
        /// Libs.CheckValue accepts.
        /// </summary>
        Version Version = new System.Version();
        private bool _control = true;
        private int _volume = 50;
        private bool _repeat;
        public static Settings Default
        {
            get { return defaultInstance; }
        }
        /// <summary>
        /// Secret mode reads and writes its own file, so its settings stay apart from the normal
        /// Setting.xml.
        /// </summary>
        private string FileName => App.SecretMode ? "Secret.xml" : "Setting.xml";
        public string MainWindow { get; set; } = string.Empty;
        public string MediaPath { get; set; } = string.Empty;
        public string ShortCutF { get; set; } = string.Empty;
        public int ShortCut {  get; set; } = 1;
        public int Volume
        {
            get { return _volume; }
            set { SetProperty(ref _volume, value); }
        }

        public bool VolumeMute { get; set; } = false;
        public float Playrate { get; set; } = 1f;
        public bool Speed { get; set; } = false;
        public bool Position { get; set; } = true;
        public bool Repeat
        {
            get { return _repeat; }
            set { SetProperty(ref _repeat, value); }
        }
        public bool TopMost { get; set; } = false;
        public bool Continue { get; set; } = true;
        public bool ControlBar
        {
            get { return _control; }
            set { SetProperty(ref _control, value); }
        }
        public bool SingleMode { get; set; } = false;
        /// <summary>
        /// The setter is private, so this instance stays for the object's lifetime; GetSettings
        /// feeds PlayList elements into it and both save paths write from it.
        /// </summary>
        public MovieList MovieList { get; private set; } = new MovieList();
        public MruManage MRUManage { get; private set; } = new MruManage(true);

        public Settings() { }

        public void SaveSetting(string path = "", string media = "")
        {
            // The mutex starts unowned and WaitOne blocks with no timeout; the finally releases it
            // even if Save throws, and disposal comes only after that release.
            using (Mutex mu = new Mutex(false, SettingKey))
            {
                mu.WaitOne();
                try
                {
                    Save(path, media);
                }
                finally
                {
                    mu.ReleaseMutex();
                }
            }
        }

        private void Save(string path, string media)
        {
            // An empty path means a normal save to the settings file; any other path is treated as
            // an export.
            var isExport = true;
            if (string.IsNullOrEmpty(path))
            {
                path = Path.Combine(App.WorkPath, FileName);
                isExport = false;
            }
            else
            {
                // Export paths that do not end in .mvlc are dropped without writing anything. The
                // check ignores case, so "list.MVLC" is accepted.
                if (!path.EndsWith(".mvlc", StringComparison.OrdinalIgnoreCase))
                    return;
            }
            var settings = new XmlWriterSettings { Indent = true, IndentChars = "    " };
            try
            {
                using (var writer = XmlWriter.Create(path, settings))
                {
                    writer.WriteStartElement("Settings");

                    writer.WriteElementString("Version", $"{App.VerInfo.Version}");
                    writer.WriteElementString("MainWindow", MainWindow);
                    writer.WriteElementString("MediaPath", MediaPath);
                    writer.WriteElementString("ShortCut", $"{ShortCut}");
                    writer.WriteElementString("ShortCutF", ShortCutF);
                    writer.WriteElementString("Volume", $"{Volume}");
                    writer.WriteElementString("VolumeMute", $"{VolumeMute}");
                    // F2 keeps two decimals, e.g. 0.5 is written as "0.50", using the current
                    // culture's decimal separator.
                    writer.WriteElementString("Playrate", $"{Playrate:F2}");
                    writer.WriteElementString("TopMost", $"{TopMost}");
                    writer.WriteElementString("Continue", $"{Continue}");
                    writer.WriteElementString("Repeat", $"{Repeat}");
                    writer.WriteElementString("Speed", $"{Speed}");
                    writer.WriteElementString("Position", $"{Position}");
                    writer.WriteElementString("ControlBar", $"{ControlBar}");
                    writer.WriteElementString("SingleMode", $"{SingleMode}");

                    // An export writes only what MovieList.Save makes of the given media string; a
                    // normal save writes the playlist with MRUManage.MRUList capped at MRUCount
                    // entries.
                    if (isExport)
                        MovieList.Save(writer, media);
                    else
                        MovieList.Save(writer, MRUManage.MRUList, MRUCount);

                    writer.WriteEndElement();
                }
            }
            catch { }
        }

        public void LoadSetting()
        {
            using (Mutex mu = new Mutex(false, SettingKey))
            {
                mu.WaitOne();
                try
                {
                    Load();
                }
                finally
                {
                    mu.ReleaseMutex();
                }
            }
        }

        private void Load()
        {
            // This must run before the file is read, because the Create call at the end uses the
            // MRU manager with the list that was parsed.
            MRUManage.Initialize(App.WorkPath, MRUCount, true, new string[] { ".wma", ".wav" });
            MRUManage.AddIcon(".mvlc", "pack://application:,,,/Resources/MViewVLC.ico");
            // In MvlcMode the settings come from the file named in App.argName instead of the
            // usual settings file.
            var file = App.MvlcMode ? App.argName : Path.Combine(App.WorkPath, FileName);
            try
            {
                using (var reader = XmlReader.Create(file))
                {
                    // The first element met is the root; GetSettings then reads its children up to
                    // the closing Settings tag, and this loop goes on through whatever remains.
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            GetSettings(reader);
                        }    
                    }
                }
            }
            catch
            {
                // If the file is missing or malformed, this returns before MRUManage.Create.
                // Values read before the error stay set, and the rest keep their defaults.
                return;
            }
            MRUManage.Create(MovieList.MRUList);
        }

        /// <summary>
        /// Each child element is matched by name and unknown names are skipped. Libs.CheckValue
        /// parses the text and is given the current value as its fallback, so a bad entry leaves
        /// that setting unchanged.
        /// </summary>
        private void GetSettings(XmlReader reader)
        {
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "Settings")
                    break;
                if (reader.NodeType != XmlNodeType.Element)
                    continue;
                switch (reader.Name)
                {
                    case "Version":
                        Version = Libs.CheckValue(reader.ReadString(), Version);
                        break;
                    case "WindowPlacement":     // ver 1.5.41 までの互換
                    case "MainWindow":
                        MainWindow = Libs.CheckValue(reader.ReadString(), MainWindow);
                        break;
                    case "MediaPath":
                        MediaPath = Libs.CheckValue(reader.ReadString(), MediaPath);
                        break;
                    case "ShortCut":
                        ShortCut = Libs.CheckValue(reader.ReadString(), ShortCut);
                        break;
                    case "ShortCutF":
                        ShortCutF = Libs.CheckValue(reader.ReadString(), ShortCutF);
                        break;
                    case "Volume":
                        // Unlike the other settings, Volume falls back to a literal 50 rather than
                        // its current value.
                        Volume = Libs.CheckValue(reader.ReadString(),50);
                        break;
                    case "VolumeMute":
                        VolumeMute = Libs.CheckValue(reader.ReadString(), VolumeMute);
                        break;
                    case "Playrate":
                        // Playrate goes through the double overload of CheckValue and is cast back
                        // to float.
                        Playrate = (float)Libs.CheckValue(reader.ReadString(), (double)Playrate);
                        break;
                    case "TopMost":
                        TopMost = Libs.CheckValue(reader.ReadString(), TopMost);
                        break;
                    case "Continue":
                        Continue = Libs.CheckValue(reader.ReadString(), Continue);
                        break;
                    case "Repeat":
                        Repeat = Libs.CheckValue(reader.ReadString(), Repeat);
                        break;
                    case "Speed":
                        Speed = Libs.CheckValue(reader.ReadString(), Speed);
                        break;
                    case "Position":
                        Position = Libs.CheckValue(reader.ReadString(), Position);
                        break;
                    case "ControlBar":
                        ControlBar = Libs.CheckValue(reader.ReadString(), ControlBar);
                        break;
                    case "SingleMode":
                        SingleMode = Libs.CheckValue(reader.ReadString(), SingleMode);
                        break;
                    case "PlayList":
                        // The reader is handed to MovieList.PlayData, which reads the playlist
                        // content from this position.
                        MovieList.PlayData(reader);
                        break;
                }
            }
        }

        /// <summary>
        /// Parses the given .mvlc into a temporary MovieList, passing each element under the root
        /// to Load with null. If at least one entry is found, it copies the first into data, adds
        /// its path to the MRU list and updates MovieList. It returns false when the list is empty
        /// or any step throws.
        /// </summary>
        public bool LoadMvlc(string mvlc, PlayData data)
        {
            var movieList = new MovieList();
            try
            {
                using (var reader = XmlReader.Create(mvlc))
                {
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            while (reader.Read())
                            {
                                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "Settings")
                                    break;
                                if (reader.NodeType != XmlNodeType.Element)
                                    continue;
                                movieList.Load(reader, null);
                            }
                        }
                    }
                }
                // With three entries in the file, only PlayList[0] is used; the others are
                // discarded along with the temporary list.
                if ( 0 < movieList.PlayList.Count)
                {
                    data.Copy(movieList.PlayList[0]);
                    MRUManage.Update(data.strPath);
                    MovieList.Upd(data);
                    return true;
                }    
            }
            catch { }
            return false;
        }
    }
}
