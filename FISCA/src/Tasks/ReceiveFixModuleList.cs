/*
 * Builds the module list from a fixed file in the options folder instead of downloading it. Each
 * line is a folder name relative to the base directory and becomes a Module with only its install
 * folder set.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace FISCA.Tasks
{	
	class ReceiveFixModuleList : FiscaTask
	{
		internal const string OptFileName = "fixmodule.list";
		
		public ReceiveFixModuleList()
		{
			
		}
		
		public override void Execute()
		{
			ApplicationStarter.SetInitStepDescription("正在讀取模組清單...");

			List<Module> _custom = new List<Module>();

            foreach (String row in File.ReadAllLines(Path.Combine(RTContext.OptionsPath, OptFileName)))                    
            {              
                Module mod = new Module();

                mod.InstallFolder = Path.Combine(RTContext.BaseDirectory, row);
 
                _custom.Add(mod); 
            } 

			RTContext.Modules = new ModuleCollection(_custom);						
		}		
	}
}
