namespace Obbezo.Views.Resources {
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class LicenseAgreement {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal LicenseAgreement() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Obbezo.Views.Resources.LicenseAgreement", typeof(LicenseAgreement).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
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
        ///   Looks up a localized string similar to Términos y condiciones.
        /// </summary>
        public static string Title {
            get {
                return ResourceManager.GetString("Title", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to He leído y acepto los términos y condiciones.
        /// </summary>
        public static string captionRead {
            get {
                return ResourceManager.GetString("captionRead", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Aceptar.
        /// </summary>
        public static string cmdAccept {
            get {
                return ResourceManager.GetString("cmdAccept", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Aceptar.
        /// </summary>
        public static string cmdOk {
            get {
                return ResourceManager.GetString("cmdOk", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Error.
        /// </summary>
        public static string errDownloadErrorTitle {
            get {
                return ResourceManager.GetString("errDownloadErrorTitle", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to No se pudieron descargar los términos y condiciones..
        /// </summary>
        public static string errUnableToDownload {
            get {
                return ResourceManager.GetString("errUnableToDownload", resourceCulture);
            }
        }
    }
}
