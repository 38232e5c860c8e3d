namespace ZenreVik.Properties {
    using System;
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ZenreVik.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static System.Drawing.Bitmap BarChart {
            get {
                object obj = ResourceManager.GetObject("BarChart", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap blank {
            get {
                object obj = ResourceManager.GetObject("blank", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap Collapse {
            get {
                object obj = ResourceManager.GetObject("Collapse", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap Expand {
            get {
                object obj = ResourceManager.GetObject("Expand", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap globe_blue {
            get {
                object obj = ResourceManager.GetObject("globe_blue", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap Gnome_Edit_Delete_25 {
            get {
                object obj = ResourceManager.GetObject("Gnome_Edit_Delete_25", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap Gnome_Zoom_Fit_Best_25 {
            get {
                object obj = ResourceManager.GetObject("Gnome_Zoom_Fit_Best_25", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Icon grab_icon_25 {
            get {
                object obj = ResourceManager.GetObject("grab_icon_25", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon hand_ico_25 {
            get {
                object obj = ResourceManager.GetObject("hand_ico_25", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap heatmap {
            get {
                object obj = ResourceManager.GetObject("heatmap", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap HERE_Hybrid_No_Label {
            get {
                object obj = ResourceManager.GetObject("HERE_Hybrid_No_Label", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap HERE_Reduced {
            get {
                object obj = ResourceManager.GetObject("HERE_Reduced", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap HERE_Reduced_No_Street {
            get {
                object obj = ResourceManager.GetObject("HERE_Reduced_No_Street", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap HERE_Terrain_No_Label {
            get {
                object obj = ResourceManager.GetObject("HERE_Terrain_No_Label", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap HERE_Traffic {
            get {
                object obj = ResourceManager.GetObject("HERE_Traffic", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap HERE_Transit {
            get {
                object obj = ResourceManager.GetObject("HERE_Transit", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string ISOCountries {
            get {
                return ResourceManager.GetString("ISOCountries", resourceCulture);
            }
        }
        
        internal static System.Drawing.Bitmap Kadaster_DKK {
            get {
                object obj = ResourceManager.GetObject("Kadaster_DKK", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap loading {
            get {
                object obj = ResourceManager.GetObject("loading", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap MapBox_Aerial {
            get {
                object obj = ResourceManager.GetObject("MapBox_Aerial", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap MapBox_Hybrid {
            get {
                object obj = ResourceManager.GetObject("MapBox_Hybrid", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap MapBox_Outdoor {
            get {
                object obj = ResourceManager.GetObject("MapBox_Outdoor", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap MapBox_Roads {
            get {
                object obj = ResourceManager.GetObject("MapBox_Roads", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap MapBox_Roads_BW {
            get {
                object obj = ResourceManager.GetObject("MapBox_Roads_BW", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap MapBox_Roads_Dark {
            get {
                object obj = ResourceManager.GetObject("MapBox_Roads_Dark", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap Nokia_Aerial {
            get {
                object obj = ResourceManager.GetObject("Nokia_Aerial", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap Nokia_Hybrid {
            get {
                object obj = ResourceManager.GetObject("Nokia_Hybrid", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap Nokia_Roads {
            get {
                object obj = ResourceManager.GetObject("Nokia_Roads", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap Nokia_Roads_BW {
            get {
                object obj = ResourceManager.GetObject("Nokia_Roads_BW", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap Nokia_Roads_Night {
            get {
                object obj = ResourceManager.GetObject("Nokia_Roads_Night", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap Nokia_Terrain {
            get {
                object obj = ResourceManager.GetObject("Nokia_Terrain", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap OSM {
            get {
                object obj = ResourceManager.GetObject("OSM", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap OSM_BW {
            get {
                object obj = ResourceManager.GetObject("OSM_BW", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap OSM_Dark {
            get {
                object obj = ResourceManager.GetObject("OSM_Dark", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap OSM_Humanitarian {
            get {
                object obj = ResourceManager.GetObject("OSM_Humanitarian", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap OSM_Light {
            get {
                object obj = ResourceManager.GetObject("OSM_Light", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap PDOK_Aerial {
            get {
                object obj = ResourceManager.GetObject("PDOK_Aerial", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap PDOK_Aerial_IR {
            get {
                object obj = ResourceManager.GetObject("PDOK_Aerial_IR", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap PDOK_AHN {
            get {
                object obj = ResourceManager.GetObject("PDOK_AHN", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap PDOK_BRT {
            get {
                object obj = ResourceManager.GetObject("PDOK_BRT", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap PDOK_BRT_BW {
            get {
                object obj = ResourceManager.GetObject("PDOK_BRT_BW", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap PDOK_BRT_Grijs {
            get {
                object obj = ResourceManager.GetObject("PDOK_BRT_Grijs", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap PDOK_BRT_Pastel {
            get {
                object obj = ResourceManager.GetObject("PDOK_BRT_Pastel", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap PDOK_BRT_Water {
            get {
                object obj = ResourceManager.GetObject("PDOK_BRT_Water", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap PDOK_Hybrid {
            get {
                object obj = ResourceManager.GetObject("PDOK_Hybrid", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap PieChart {
            get {
                object obj = ResourceManager.GetObject("PieChart", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap thematic_transparent {
            get {
                object obj = ResourceManager.GetObject("thematic_transparent", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Icon zoom_in_25 {
            get {
                object obj = ResourceManager.GetObject("zoom_in_25", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
    }
}
