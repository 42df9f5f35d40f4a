namespace FISCA.Properties {
    /// <summary>
    ///   一個強類型的資源類別，用於查詢當地語系化字串等等。
    /// </summary>
    // 這個類別是自動產生的，其產生的方式為透過 StronglyTypedResourceBuilder
    // 類別透過如 ResGen 或 Visual Studio 的工具。
    // 若要加入或移除成員，請編輯您的 .ResX 檔，然後重新執行 ResGen
    // (利用 /str 選項)，或重建 VS 專案。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   傳回這個類別所使用的快取的 ResourceManager 執行個體。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("FISCA.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   對所有資源查閱覆寫目前執行緒的 CurrentUICulture 屬性。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string ActiproSoftware_SQL {
            get {
                return ResourceManager.GetString("ActiproSoftware_SQL", resourceCulture);
            }
        }
        
        internal static string ActiproSoftware_XML {
            get {
                return ResourceManager.GetString("ActiproSoftware_XML", resourceCulture);
            }
        }
        
        internal static string ConsoleText {
            get {
                return ResourceManager.GetString("ConsoleText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   搜尋類似 (位元影像)。
        /// </summary>
        internal static System.Drawing.Bitmap info_128 {
            get {
                object obj = ResourceManager.GetObject("info_128", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   搜尋類似 (位元影像)。
        /// </summary>
        internal static System.Drawing.Bitmap next_32 {
            get {
                object obj = ResourceManager.GetObject("next_32", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查詢類似 (圖示)的 System.Drawing.Icon 類型當地語系化資源。
        /// </summary>
        internal static System.Drawing.Icon notify {
            get {
                object obj = ResourceManager.GetObject("notify", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
    }
}
