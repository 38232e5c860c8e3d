namespace ZenreVik.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.4.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("https://services.example/RegistrationSVC/RegistrationService.asmx")]
        public string ZenreVik_RegisterInstallation_Service {
            get {
                return ((string)(this["ZenreVik_RegisterInstallation_Service"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.ConnectionString)]
        [global::System.Configuration.DefaultSettingValueAttribute("Provider=Microsoft.ACE.OLEDB.12.0;Data Source=D:\\Server\\Office\\ISOCountries.accd" +
            "b")]
        public string ISOCountriesConnectionString {
            get {
                return ((string)(this["ISOCountriesConnectionString"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.ConnectionString)]
        [global::System.Configuration.DefaultSettingValueAttribute("Provider=Microsoft.ACE.OLEDB.12.0;Data Source=|DataDirectory|\\Resources\\ISOCount" +
            "ries.accdb;Persist Security Info=True")]
        public string ISOCountriesConnectionString1 {
            get {
                return ((string)(this["ISOCountriesConnectionString1"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://api.pdok.nl/bzk/locatieserver/search/v3_1/free")]
        public string Geocoder_PDOK2017 {
            get {
                return ((string)(this["Geocoder_PDOK2017"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://geocode.search.hereapi.com/v1/geocode")]
        public string Geocoder_Here_token {
            get {
                return ((string)(this["Geocoder_Here_token"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://spectrumdev.pbinsight.com:8080/services/GeocodeAddressAllCountries?wsdl")]
        public string Geocoder_Spectrum {
            get {
                return ((string)(this["Geocoder_Spectrum"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://spectrum.pbondemand.com/rest/GeocodeAddressAllCountries/results.json")]
        public string Geocoder_SpectrumJson {
            get {
                return ((string)(this["Geocoder_SpectrumJson"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://reverse.geocoder.ls.hereapi.com/6.2/reversegeocode.json")]
        public string Geocoder_HereReverse_token {
            get {
                return ((string)(this["Geocoder_HereReverse_token"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://maps.hereapi.com")]
        public string HereRequest_HereRasterAPI {
            get {
                return ((string)(this["HereRequest_HereRasterAPI"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://traffic.maps.hereapi.com")]
        public string HereRequest_HereTrafficAPI {
            get {
                return ((string)(this["HereRequest_HereTrafficAPI"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://api.mapbox.com/styles/v1/mapbox/{0}/tiles/256/{1}/{2}/{3}?access_token={4}")]
        public string MapBoxRequest_UrlMapBox {
            get {
                return ((string)(this["MapBoxRequest_UrlMapBox"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://isoline.router.hereapi.com/v8/isolines")]
        public string Routing_HereIso_token {
            get {
                return ((string)(this["Routing_HereIso_token"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://transit.api.here.com/v3/isochrone.json")]
        public string Routing_HereTransit_token {
            get {
                return ((string)(this["Routing_HereTransit_token"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://matrix.route.ls.hereapi.com/routing/7.2/calculatematrix.json")]
        public string Routing_HereCalculateMatrix_token {
            get {
                return ((string)(this["Routing_HereCalculateMatrix_token"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://wse.ls.hereapi.com/2/findsequence.json")]
        public string Routing_HereWaypointSequence_token {
            get {
                return ((string)(this["Routing_HereWaypointSequence_token"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://router.hereapi.com/v8/routes")]
        public string Routing_HereRouting_token {
            get {
                return ((string)(this["Routing_HereRouting_token"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://spectrumdev.pbinsight.com:8080/services/GetTravelBoundary?wsdl")]
        public string Routing_Spectrum {
            get {
                return ((string)(this["Routing_Spectrum"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://service.pdok.nl/brt/achtergrondkaart/wmts/v2_0?request=getcapabilities&service=wmts")]
        public string PDOK_BRT_WMTS {
            get {
                return ((string)(this["PDOK_BRT_WMTS"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://service.pdok.nl/hwh/luchtfotorgb/wmts/v1_0?&request=GetCapabilities&service=wmts")]
        public string PDOK_LuchtfotoRGB_WMTS {
            get {
                return ((string)(this["PDOK_LuchtfotoRGB_WMTS"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://service.pdok.nl/bzk/luchtfotolabels/wmts/v1_0?request=getcapabilities&service=wmts")]
        public string PDOK_LuchtfotoLabels_WMTS {
            get {
                return ((string)(this["PDOK_LuchtfotoLabels_WMTS"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://service.pdok.nl/hwh/luchtfotocir/wmts/v1_0?&request=GetCapabilities&service=wmts")]
        public string PDOK_LuchtfotoCIR_WMTS {
            get {
                return ((string)(this["PDOK_LuchtfotoCIR_WMTS"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://service.pdok.nl/kadaster/kadastralekaart/wmts/v5_0?request=GetCapabilities&service=WMTS")]
        public string PDOK_Kadaster_WMTS {
            get {
                return ((string)(this["PDOK_Kadaster_WMTS"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://service.pdok.nl/rws/ahn3/wmts/v1_0?request=getcapabilities&service=wmts")]
        public string PDOK_AHN3_WMTS {
            get {
                return ((string)(this["PDOK_AHN3_WMTS"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://service.pdok.nl/kadaster/kadastralekaart/wfs/v5_0")]
        public string PDOK_Kadaster_WFS {
            get {
                return ((string)(this["PDOK_Kadaster_WFS"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://icanhazip.com/")]
        public string RegistrationCheck_IcanHazIP {
            get {
                return ((string)(this["RegistrationCheck_IcanHazIP"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://checkip.dyndns.org/")]
        public string RegistrationCheck_CheckIP {
            get {
                return ((string)(this["RegistrationCheck_CheckIP"]));
            }
        }
    }
}
