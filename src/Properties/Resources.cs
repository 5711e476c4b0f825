namespace BrileDor.Properties {
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("BrileDor.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture { get; set; }

        internal static global::System.Drawing.Bitmap AdvancedOptionsPage {
            get {
                return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("AdvancedOptionsPage", Culture)));
            }
        }

        internal static global::System.Drawing.Bitmap closeTab {
            get {
                return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("closeTab", Culture)));
            }
        }

        internal static global::System.Drawing.Bitmap closeTabInactive {
            get {
                return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("closeTabInactive", Culture)));
            }
        }

        internal static string exceptionUnsupportedOperation {
            get {
                return ResourceManager.GetString("exceptionUnsupportedOperation", Culture);
            }
        }

        internal static string footer_html {
            get {
                return ResourceManager.GetString("footer_html", Culture);
            }
        }

        internal static string header_html {
            get {
                return ResourceManager.GetString("header_html", Culture);
            }
        }

        internal static global::System.Drawing.Icon icecast2_icon {
            get {
                return ((global::System.Drawing.Icon)(ResourceManager.GetObject("icecast2_icon", Culture)));
            }
        }

        internal static global::System.Drawing.Bitmap options_audio {
            get {
                return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("options_audio", Culture)));
            }
        }

        internal static global::System.Drawing.Bitmap options_connection {
            get {
                return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("options_connection", Culture)));
            }
        }

        internal static global::System.Drawing.Bitmap options_windows {
            get {
                return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("options_windows", Culture)));
            }
        }

        internal static global::System.Drawing.Icon rtb_icon {
            get {
                return ((global::System.Drawing.Icon)(ResourceManager.GetObject("rtb_icon", Culture)));
            }
        }

        internal static global::System.Drawing.Bitmap rtb_new {
            get {
                return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("rtb_new", Culture)));
            }
        }

        internal static global::System.Drawing.Bitmap rtb_web_logo {
            get {
                return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("rtb_web_logo", Culture)));
            }
        }

        internal static global::System.Drawing.Bitmap rtb_web_logo_text {
            get {
                return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("rtb_web_logo_text", Culture)));
            }
        }

        internal static global::System.Drawing.Icon sc_icon {
            get {
                return ((global::System.Drawing.Icon)(ResourceManager.GetObject("sc_icon", Culture)));
            }
        }

        internal static global::System.Drawing.Icon steamcast_icon {
            get {
                return ((global::System.Drawing.Icon)(ResourceManager.GetObject("steamcast_icon", Culture)));
            }
        }

        internal static string stylesheet_css {
            get {
                return ResourceManager.GetString("stylesheet_css", Culture);
            }
        }

        internal static global::System.Drawing.Icon wm_icon {
            get {
                return ((global::System.Drawing.Icon)(ResourceManager.GetObject("wm_icon", Culture)));
            }
        }
    }
}
