/*
 * Adds two ribbon features, the diagnostics-mode code and the advanced-tool-set code, to the 開發
 * entry of the role ACL source.
 */
using FISCA.Permission;
using FISCA.DSAUtil;

namespace FISCA.Tasks
{
	internal class InitBuildInPermission : FiscaTask
	{
		/// <summary>
		/// InitModules checks this code to enable the advanced tools menu.
		/// </summary>
		public const string AdvToolSetCode = "drarelix.AdvancedToolSet";
		public const string DiagnosticsMode = "drarelix.DiagnosticsMode";

		public override void Execute()
		{
			RoleAclSource.Instance["開發"].Add(new RibbonFeature(DiagnosticsMode, "啟動診斷模式"));
			RoleAclSource.Instance["開發"].Add(new RibbonFeature(AdvToolSetCode, "使用進階工具集"));    
		}
	}
}
