using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

namespace MicroficheServer.Properties
{
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [DebuggerNonUserCode]
    public class Resources
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal Resources()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    var manager = new ResourceManager("MicroficheServer.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = manager;
                }
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        private static string Get(string name)
        {
            return ResourceManager.GetString(name, resourceCulture);
        }

        public static string ARI => Get("ARI");
        public static string ARIExe => Get("ARIExe");
        public static string ARIpath32 => Get("ARIpath32");
        public static string ARIpath64 => Get("ARIpath64");
        public static string ARIProcess => Get("ARIProcess");
        public static string DmsListener_ProcessDocument_Cant_start_Process => Get("DmsListener_ProcessDocument_Cant_start_Process");
        public static string DmsListener_ProcessDocument_Cant_start_Process_for_exe_ => Get("DmsListener_ProcessDocument_Cant_start_Process_for_exe_");
        public static string DmsListener_ProcessDocument_Fiche_Finder_location_empty_please_configure => Get("DmsListener_ProcessDocument_Fiche_Finder_location_empty_please_configure");
        public static string FicheChoices_BtnOkClick_Application_restart_may_be_required => Get("FicheChoices_BtnOkClick_Application_restart_may_be_required");
        public static string FicheChoices_BtnOkClick_Error_Port_Value_Required => Get("FicheChoices_BtnOkClick_Error_Port_Value_Required");
        public static string FicheChoices_BtnOkClick_Must_enter_a_port_value_for_Honda_ => Get("FicheChoices_BtnOkClick_Must_enter_a_port_value_for_Honda_");
        public static string FicheChoices_BtnOkClick_Must_enter_a_port_value_for_snapon => Get("FicheChoices_BtnOkClick_Must_enter_a_port_value_for_snapon");
        public static string FicheChoices_BtnOkClick_Must_enter_a_port_value_for_Yamaha_ => Get("FicheChoices_BtnOkClick_Must_enter_a_port_value_for_Yamaha_");
        public static string FicheFinder_button1_Click_Error__Could_not_read_file_from_disk__Original_error__ => Get("FicheFinder_button1_Click_Error__Could_not_read_file_from_disk__Original_error__");
        public static string FicheFinder_button1_Click_exe_files____exe____exe => Get("FicheFinder_button1_Click_exe_files____exe____exe");
        public static string FicheFinder_button1_Click_Ouch_should_not_be_here_at_all => Get("FicheFinder_button1_Click_Ouch_should_not_be_here_at_all");
        public static string HLSM => Get("HLSM");
        public static string HLSMExe => Get("HLSMExe");
        public static string HLSMpath32 => Get("HLSMpath32");
        public static string HLSMpath64 => Get("HLSMpath64");
        public static string HLSMProcess => Get("HLSMProcess");
        public static string HondaExe => Get("HondaExe");
        public static string HondaIn => Get("HondaIn");
        public static string HondaInExe => Get("HondaInExe");
        public static string HondaInPath32 => Get("HondaInPath32");
        public static string HondaInProcess => Get("HondaInProcess");
        public static string HondaPath => Get("HondaPath");
        public static string ITEMS_CANT_BE_NULL => Get("ITEMS_CANT_BE_NULL");
        public static string MainWindow_InitCom_Error => Get("MainWindow_InitCom_Error");
        public static string OK_TO_EXIT => Get("OK_TO_EXIT");
        public static string PolicyReturnValue => Get("PolicyReturnValue");
        public static string RESET_MICROFICHE => Get("RESET_MICROFICHE");
        public static string SETTINGS_MAY_REQUIRE_RESTART => Get("SETTINGS_MAY_REQUIRE_RESTART");
        public static string SnapOn => Get("SnapOn");
        public static string SnapOnExe => Get("SnapOnExe");
        public static string SnapOnPath32 => Get("SnapOnPath32");
        public static string SnapOnPath64 => Get("SnapOnPath64");
        public static string SnaponPortError => Get("SnaponPortError");
        public static string SnaponPortHeader => Get("SnaponPortHeader");
        public static string SnapOnProcess => Get("SnapOnProcess");
        public static string YamahaProcess => Get("YamahaProcess");
        public static string YamahaSnapon => Get("YamahaSnapon");
        public static string YamahaSnaponExe => Get("YamahaSnaponExe");
        public static string YamahaSnaponPath32 => Get("YamahaSnaponPath32");
        public static string YamahaSnaponPath64 => Get("YamahaSnaponPath64");
    }
}
