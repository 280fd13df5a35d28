namespace Obbezo.Views.Resources {
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Login {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Login() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Obbezo.Views.Resources.Login", typeof(Login).Assembly);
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
        ///   Looks up a localized string similar to Aplicación de.
        /// </summary>
        public static string captionApplicationBy {
            get {
                return ResourceManager.GetString("captionApplicationBy", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Olvidé mi contraseña.
        /// </summary>
        public static string captionChangeMyPassword {
            get {
                return ResourceManager.GetString("captionChangeMyPassword", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to ¿Necesita ayuda? Visite nuestra .
        /// </summary>
        public static string captionContactUs {
            get {
                return ResourceManager.GetString("captionContactUs", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Contraseña.
        /// </summary>
        public static string captionPassword {
            get {
                return ResourceManager.GetString("captionPassword", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to página de soporte.
        /// </summary>
        public static string captionSupportPage {
            get {
                return ResourceManager.GetString("captionSupportPage", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Usuario.
        /// </summary>
        public static string captionUsername {
            get {
                return ResourceManager.GetString("captionUsername", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Ingresar.
        /// </summary>
        public static string cmdLogin {
            get {
                return ResourceManager.GetString("cmdLogin", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Ver términos y condiciones.
        /// </summary>
        public static string cmdViewTermsOfService {
            get {
                return ResourceManager.GetString("cmdViewTermsOfService", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Iniciar sesión.
        /// </summary>
        public static string page_caption {
            get {
                return ResourceManager.GetString("page_caption", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to https://www.vendor-docs.example/support/.
        /// </summary>
        public static string urlSupportPage {
            get {
                return ResourceManager.GetString("urlSupportPage", resourceCulture);
            }
        }
    }
}
