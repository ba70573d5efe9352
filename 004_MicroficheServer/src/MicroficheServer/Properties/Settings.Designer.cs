using System.CodeDom.Compiler;
using System.Configuration;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using MicroficheServer.Properties;

namespace MicroficheServer.Properties
{
    [GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.4.0.0")]
	public sealed class Settings : ApplicationSettingsBase
	{
		private static Settings defaultInstance = (Settings)(object)SettingsBase.Synchronized((SettingsBase)new Settings());

		public static Settings Default
		{
			get
			{
				return defaultInstance;
			}
		}

		[DebuggerNonUserCode]
		[DefaultSettingValue("")]
		[UserScopedSetting]
		public string FicheFinder
		{
			get
			{
				return (string)this["FicheFinder"];
			}
			set
			{
				this["FicheFinder"] = value;
			}
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("")]
		public string ProcessName
		{
			get
			{
				return (string)this["ProcessName"];
			}
			set
			{
				this["ProcessName"] = value;
			}
		}

		[DefaultSettingValue("2345")]
		[DebuggerNonUserCode]
		[UserScopedSetting]
		public string PartsManagerProPort
		{
			get
			{
				return (string)this["PartsManagerProPort"];
			}
			set
			{
				this["PartsManagerProPort"] = value;
			}
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool HlsmEnabled
		{
			get
			{
				return (bool)this["HlsmEnabled"];
			}
			set
			{
				this["HlsmEnabled"] = value;
			}
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool AriEnabled
		{
			get
			{
				return (bool)this["AriEnabled"];
			}
			set
			{
				this["AriEnabled"] = value;
			}
		}

		[UserScopedSetting]
		[DefaultSettingValue("False")]
		[DebuggerNonUserCode]
		public bool SnaponDesktopEnabled
		{
			get
			{
				return (bool)this["SnaponDesktopEnabled"];
			}
			set
			{
				this["SnaponDesktopEnabled"] = value;
			}
		}

		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		[UserScopedSetting]
		public bool HondaEnabled
		{
			get
			{
				return (bool)this["HondaEnabled"];
			}
			set
			{
				this["HondaEnabled"] = value;
			}
		}

		[DefaultSettingValue("2345")]
		[UserScopedSetting]
		[DebuggerNonUserCode]
		public string SnaponDesktopPort
		{
			get
			{
				return (string)this["SnaponDesktopPort"];
			}
			set
			{
				this["SnaponDesktopPort"] = value;
			}
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool KawasakiEnabled
		{
			get
			{
				return (bool)this["KawasakiEnabled"];
			}
			set
			{
				this["KawasakiEnabled"] = value;
			}
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool ArcticCatEnabled
		{
			get
			{
				return (bool)this["ArcticCatEnabled"];
			}
			set
			{
				this["ArcticCatEnabled"] = value;
			}
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool BrpEnabled
		{
			get
			{
				return (bool)this["BrpEnabled"];
			}
			set
			{
				this["BrpEnabled"] = value;
			}
		}

		[DebuggerNonUserCode]
		[UserScopedSetting]
		[DefaultSettingValue("")]
		public string AriFichePath
		{
			get
			{
				return (string)this["AriFichePath"];
			}
			set
			{
				this["AriFichePath"] = value;
			}
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("")]
		public string HlsmFichePath
		{
			get
			{
				return (string)this["HlsmFichePath"];
			}
			set
			{
				this["HlsmFichePath"] = value;
			}
		}

		[DebuggerNonUserCode]
		[UserScopedSetting]
		[DefaultSettingValue("")]
		public string SnapOnFicheDesktopPath
		{
			get
			{
				return (string)this["SnapOnFicheDesktopPath"];
			}
			set
			{
				this["SnapOnFicheDesktopPath"] = value;
			}
		}

		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		[UserScopedSetting]
		public string SingleOrDefaultEnabled
		{
			get
			{
				return (string)this["SingleOrDefaultEnabled"];
			}
			set
			{
				this["SingleOrDefaultEnabled"] = value;
			}
		}

		[DefaultSettingValue("")]
		[DebuggerNonUserCode]
		[UserScopedSetting]
		public string SingleOrDefaultFichePath
		{
			get
			{
				return (string)this["SingleOrDefaultFichePath"];
			}
			set
			{
				this["SingleOrDefaultFichePath"] = value;
			}
		}

		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		[UserScopedSetting]
		public bool HondaCdEnabled
		{
			get
			{
				return (bool)this["HondaCdEnabled"];
			}
			set
			{
				this["HondaCdEnabled"] = value;
			}
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("")]
		public string HondaFichePath
		{
			get
			{
				return (string)this["HondaFichePath"];
			}
			set
			{
				this["HondaFichePath"] = value;
			}
		}

		[DebuggerNonUserCode]
		[UserScopedSetting]
		[DefaultSettingValue("5655")]
		public string WsPortNo
		{
			get
			{
				return (string)this["WsPortNo"];
			}
			set
			{
				this["WsPortNo"] = value;
			}
		}

		[DebuggerNonUserCode]
		[UserScopedSetting]
		[DefaultSettingValue("2345")]
		public string SnaponWebPort
		{
			get
			{
				return (string)this["SnaponWebPort"];
			}
			set
			{
				this["SnaponWebPort"] = value;
			}
		}

		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		[UserScopedSetting]
		public bool SnaponWebEnabled
		{
			get
			{
				return (bool)this["SnaponWebEnabled"];
			}
			set
			{
				this["SnaponWebEnabled"] = value;
			}
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("https://pmpro.snaponepc.com/")]
		public string SnapOnFicheWebPath
		{
			get
			{
				return (string)this["SnapOnFicheWebPath"];
			}
			set
			{
				this["SnapOnFicheWebPath"] = value;
			}
		}

		[DebuggerNonUserCode]
		[UserScopedSetting]
		[DefaultSettingValue("True")]
		public bool Trace
		{
			get
			{
				return (bool)this["Trace"];
			}
			set
			{
				this["Trace"] = value;
			}
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("True")]
		public bool UpgradeRequired
		{
			get
			{
				return (bool)this["UpgradeRequired"];
			}
			set
			{
				this["UpgradeRequired"] = value;
			}
		}

		[DefaultSettingValue("False")]
		[DebuggerNonUserCode]
		[UserScopedSetting]
		public bool AriWebEnabled
		{
			get
			{
				return (bool)this["AriWebEnabled"];
			}
			set
			{
				this["AriWebEnabled"] = value;
			}
		}

		[DebuggerNonUserCode]
		[UserScopedSetting]
		[DefaultSettingValue("bsio_in.tmp")]
		public string MicroficheFolderFileNameInput
		{
			get
			{
				return (string)this["MicroficheFolderFileNameInput"];
			}
			set
			{
				this["MicroficheFolderFileNameInput"] = value;
			}
		}

		[DebuggerNonUserCode]
		[UserScopedSetting]
		[DefaultSettingValue("bsio_out.tmp")]
		public string MicroficheFolderFileNameOutput
		{
			get
			{
				return (string)this["MicroficheFolderFileNameOutput"];
			}
			set
			{
				this["MicroficheFolderFileNameOutput"] = value;
			}
		}
	}
}
