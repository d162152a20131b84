using Autodesk.AutoCAD.DatabaseServices;

namespace braraVia.AutoCAD
{
	/// <summary>
	/// Klasse AcadProductKey; Wert gilt sowohl für AutoCAD als auch für BricsCAD
	/// </summary>
	internal static class AcadProductKey
	{
		#region Konstanten
		/// <summary>
		/// Name der AcDb-Parent-DLL
		/// </summary>
		public const string AcDb = "AcDb25.dll";

		/// <summary>
		/// Konstante für AutoCAD-Kommandointerface
		/// </summary>
		public const string acedCmd = "acedCmdS";

		/// <summary>
		/// Mangled C++ export names used to bind native host functions; each string must match the
		/// exported symbol exactly, or the lookup fails.
		/// </summary>
		public const string acedInitDialog = "?acedInitDialog@@YA_N_N@Z";

		/// <summary>
		/// The x86 and x64 forms differ in the pointer and reference qualifiers (PB versus PEB, AA
		/// versus AEA) of the mangled signature, and ads_name holds long (J) versus __int64 (_J).
		/// </summary>
		public const string acedPromptx86 = "?acedPostCommand@@YA_NPB_W@Z";
		public const string acedPromptx64 = "?acedPostCommand@@YA_NPEB_W@Z";

		public const string acdbGetAdsNamex86 = "?acdbGetAdsName@@YA?AW4ErrorStatus@Acad@@AAY01JVAcDbObjectId@@@Z";
		public const string acdbGetAdsNamex64 = "?acdbGetAdsName@@YA?AW4ErrorStatus@Acad@@AEAY01_JVAcDbObjectId@@@Z";

		public const string acedGetSysvarListx86 = "?acedGetSysvarList@@YAHPB_WAAV?$AcArray@VAcString@@V?$AcArrayObjectCopyReallocator@VAcString@@@@@@@Z";
		public const string acedGetSysvarListx64 = "?acedGetSysvarList@@YAHPEB_WAEAV?$AcArray@VAcString@@V?$AcArrayObjectCopyReallocator@VAcString@@@@@@@Z";

		public const string acedRegisterFilterWinMsgx86 = "?acedRegisterFilterWinMsg@@YA_NQ6A_NPAUtagMSG@@@Z@Z";
		public const string acedRegisterFilterWinMsgx64 = "?acedRegisterFilterWinMsg@@YA_NQ6A_NPEAUtagMSG@@@Z@Z";
		public const string acedRemoveFilterWinMsgx86 = "?acedRemoveFilterWinMsg@@YA_NQ6A_NPAUtagMSG@@@Z@Z";
		public const string acedRemoveFilterWinMsgx64 = "?acedRemoveFilterWinMsg@@YA_NQ6A_NPEAUtagMSG@@@Z@Z";
		#endregion
		/// <summary>
		/// Rückgabe des AutoCAD(Bricscad)-Registry-Key
		/// </summary>
		public static string Get
		{
			get
			{
				// The machine registry root of the running host product; AcadApp opens it under
				// HKEY_LOCAL_MACHINE and builds the profile key from it.
				return HostApplicationServices.Current.MachineRegistryProductRootKey;
			}
		}
		/// <summary>
		/// Rückgabe AutoCAD-Version
		/// </summary>
		public static string Version
		{
			get
			{
				// The release market version string as reported by the host.
				return HostApplicationServices.Current.releaseMarketVersion;
			}
		}
	}
}
