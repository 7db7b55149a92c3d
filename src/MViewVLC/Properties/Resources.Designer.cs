namespace MViewVLC.Properties {
    /// <summary>
    ///   ローカライズされた文字列などを検索するための、強く型指定されたリソース クラスです。
    /// </summary>
    // このクラスは StronglyTypedResourceBuilder クラスが ResGen
    // または Visual Studio のようなツールを使用して自動生成されました。
    // メンバーを追加または削除するには、.ResX ファイルを編集して、/str オプションと共に
    // ResGen を実行し直すか、または VS プロジェクトをビルドし直します。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "18.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public Resources() {
        }
        
        /// <summary>
        ///   このクラスで使用されているキャッシュされた ResourceManager インスタンスを返します。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("MViewVLC.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   現在のスレッドの CurrentUICulture プロパティを、
        ///   このリソース クラスを使用して行われるすべてのリソース参照に対してオーバーライドします。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///    {0} の型のローカライズされた文字列を検索します。
        /// </summary>
        public static string AppName {
            get {
                return ResourceManager.GetString("AppName", resourceCulture);
            }
        }
        
        /// <summary>
        ///    {0} の型のローカライズされた文字列を検索します。
        /// </summary>
        public static string B_Cont {
            get {
                return ResourceManager.GetString("B_Cont", resourceCulture);
            }
        }
        
        /// <summary>
        ///    {0} の型のローカライズされた文字列を検索します。
        /// </summary>
        public static string B_Rept {
            get {
                return ResourceManager.GetString("B_Rept", resourceCulture);
            }
        }
        
        /// <summary>
        ///    {0} の型のローカライズされた文字列を検索します。
        /// </summary>
        public static string B_Short {
            get {
                return ResourceManager.GetString("B_Short", resourceCulture);
            }
        }
        
        /// <summary>
        ///    {0} の型のローカライズされた文字列を検索します。
        /// </summary>
        public static string B_Top {
            get {
                return ResourceManager.GetString("B_Top", resourceCulture);
            }
        }
        
        /// <summary>
        ///    {0} の型のローカライズされた文字列を検索します。
        /// </summary>
        public static string D_Title {
            get {
                return ResourceManager.GetString("D_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///    {0} の型のローカライズされた文字列を検索します。
        /// </summary>
        public static string E_Folder {
            get {
                return ResourceManager.GetString("E_Folder", resourceCulture);
            }
        }
        
        /// <summary>
        ///    {0} の型のローカライズされた文字列を検索します。
        /// </summary>
        public static string E_Multi {
            get {
                return ResourceManager.GetString("E_Multi", resourceCulture);
            }
        }
        
        /// <summary>
        ///    {0} の型のローカライズされた文字列を検索します。
        /// </summary>
        public static string E_MVLC {
            get {
                return ResourceManager.GetString("E_MVLC", resourceCulture);
            }
        }
        
        /// <summary>
        ///    {0} の型のローカライズされた文字列を検索します。
        /// </summary>
        public static string E_Play {
            get {
                return ResourceManager.GetString("E_Play", resourceCulture);
            }
        }
        
        /// <summary>
        ///    {0} の型のローカライズされた文字列を検索します。
        /// </summary>
        public static string G_Save {
            get {
                return ResourceManager.GetString("G_Save", resourceCulture);
            }
        }
        
        /// <summary>
        ///    {0} の型のローカライズされた文字列を検索します。
        /// </summary>
        public static string L_PFile {
            get {
                return ResourceManager.GetString("L_PFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///    {0} の型のローカライズされた文字列を検索します。
        /// </summary>
        public static string M_Ctrl {
            get {
                return ResourceManager.GetString("M_Ctrl", resourceCulture);
            }
        }
        
        /// <summary>
        ///    {0} の型のローカライズされた文字列を検索します。
        /// </summary>
        public static string M_Loading {
            get {
                return ResourceManager.GetString("M_Loading", resourceCulture);
            }
        }
        
        /// <summary>
        ///    {0} の型のローカライズされた文字列を検索します。
        /// </summary>
        public static string M_Play {
            get {
                return ResourceManager.GetString("M_Play", resourceCulture);
            }
        }
        
        /// <summary>
        ///    {0} の型のローカライズされた文字列を検索します。
        /// </summary>
        public static string M_Secret {
            get {
                return ResourceManager.GetString("M_Secret", resourceCulture);
            }
        }
        
        /// <summary>
        ///    {0} の型のローカライズされた文字列を検索します。
        /// </summary>
        public static string M_Sendto {
            get {
                return ResourceManager.GetString("M_Sendto", resourceCulture);
            }
        }
        
        /// <summary>
        ///    {0} の型のローカライズされた文字列を検索します。
        /// </summary>
        public static string M_SendtoDel {
            get {
                return ResourceManager.GetString("M_SendtoDel", resourceCulture);
            }
        }
        
        /// <summary>
        ///    {0} の型のローカライズされた文字列を検索します。
        /// </summary>
        public static string M_SetMulti {
            get {
                return ResourceManager.GetString("M_SetMulti", resourceCulture);
            }
        }
        
        /// <summary>
        ///    {0} の型のローカライズされた文字列を検索します。
        /// </summary>
        public static string M_SetSingle {
            get {
                return ResourceManager.GetString("M_SetSingle", resourceCulture);
            }
        }
        
        /// <summary>
        ///    {0} の型のローカライズされた文字列を検索します。
        /// </summary>
        public static string M_Short {
            get {
                return ResourceManager.GetString("M_Short", resourceCulture);
            }
        }
        
        /// <summary>
        ///    {0} の型のローカライズされた文字列を検索します。
        /// </summary>
        public static string M_Video {
            get {
                return ResourceManager.GetString("M_Video", resourceCulture);
            }
        }
        
        /// <summary>
        ///    {0} の型のローカライズされた文字列を検索します。
        /// </summary>
        public static string R_Any {
            get {
                return ResourceManager.GetString("R_Any", resourceCulture);
            }
        }
        
        /// <summary>
        ///    {0} の型のローカライズされた文字列を検索します。
        /// </summary>
        public static string R_Desk {
            get {
                return ResourceManager.GetString("R_Desk", resourceCulture);
            }
        }
        
        /// <summary>
        ///    {0} の型のローカライズされた文字列を検索します。
        /// </summary>
        public static string R_Play {
            get {
                return ResourceManager.GetString("R_Play", resourceCulture);
            }
        }
        
        /// <summary>
        ///    {0} の型のローカライズされた文字列を検索します。
        /// </summary>
        public static string T_Frame {
            get {
                return ResourceManager.GetString("T_Frame", resourceCulture);
            }
        }
        
        /// <summary>
        ///    {0} の型のローカライズされた文字列を検索します。
        /// </summary>
        public static string T_Loop {
            get {
                return ResourceManager.GetString("T_Loop", resourceCulture);
            }
        }
        
        /// <summary>
        ///    {0} の型のローカライズされた文字列を検索します。
        /// </summary>
        public static string T_Mute {
            get {
                return ResourceManager.GetString("T_Mute", resourceCulture);
            }
        }
        
        /// <summary>
        ///    {0} の型のローカライズされた文字列を検索します。
        /// </summary>
        public static string T_Play {
            get {
                return ResourceManager.GetString("T_Play", resourceCulture);
            }
        }
        
        /// <summary>
        ///    {0} の型のローカライズされた文字列を検索します。
        /// </summary>
        public static string T_Position {
            get {
                return ResourceManager.GetString("T_Position", resourceCulture);
            }
        }
        
        /// <summary>
        ///    {0} の型のローカライズされた文字列を検索します。
        /// </summary>
        public static string T_Puse {
            get {
                return ResourceManager.GetString("T_Puse", resourceCulture);
            }
        }
        
        /// <summary>
        ///    {0} の型のローカライズされた文字列を検索します。
        /// </summary>
        public static string T_Ref {
            get {
                return ResourceManager.GetString("T_Ref", resourceCulture);
            }
        }
        
        /// <summary>
        ///    {0} の型のローカライズされた文字列を検索します。
        /// </summary>
        public static string T_Scen {
            get {
                return ResourceManager.GetString("T_Scen", resourceCulture);
            }
        }
        
        /// <summary>
        ///    {0} の型のローカライズされた文字列を検索します。
        /// </summary>
        public static string T_Secret {
            get {
                return ResourceManager.GetString("T_Secret", resourceCulture);
            }
        }
        
        /// <summary>
        ///    {0} の型のローカライズされた文字列を検索します。
        /// </summary>
        public static string T_Set {
            get {
                return ResourceManager.GetString("T_Set", resourceCulture);
            }
        }
        
        /// <summary>
        ///    {0} の型のローカライズされた文字列を検索します。
        /// </summary>
        public static string T_Speed {
            get {
                return ResourceManager.GetString("T_Speed", resourceCulture);
            }
        }
        
        /// <summary>
        ///    {0} の型のローカライズされた文字列を検索します。
        /// </summary>
        public static string T_Stop {
            get {
                return ResourceManager.GetString("T_Stop", resourceCulture);
            }
        }
        
        /// <summary>
        ///    {0} の型のローカライズされた文字列を検索します。
        /// </summary>
        public static string T_Task {
            get {
                return ResourceManager.GetString("T_Task", resourceCulture);
            }
        }
        
        /// <summary>
        ///    {0} の型のローカライズされた文字列を検索します。
        /// </summary>
        public static string T_Time {
            get {
                return ResourceManager.GetString("T_Time", resourceCulture);
            }
        }
        
        /// <summary>
        ///    {0} の型のローカライズされた文字列を検索します。
        /// </summary>
        public static string T_Unmute {
            get {
                return ResourceManager.GetString("T_Unmute", resourceCulture);
            }
        }
        
        /// <summary>
        ///    {0} の型のローカライズされた文字列を検索します。
        /// </summary>
        public static string T_Volum {
            get {
                return ResourceManager.GetString("T_Volum", resourceCulture);
            }
        }
        
        /// <summary>
        ///    {0} の型のローカライズされた文字列を検索します。
        /// </summary>
        public static string W_Secret {
            get {
                return ResourceManager.GetString("W_Secret", resourceCulture);
            }
        }
    }
}
