/*
 * Builds an assembly resolver over a copy of the current module list and preloads its assemblies.
 * It then routes the app domain's AssemblyResolve event to RTContext.
 */
using System;
using System.Collections.Generic;

namespace FISCA.Tasks
{
	class InitAssemblyResolver : FiscaTask
	{	
		public InitAssemblyResolver()
		{
			
		}
		
		public override void Execute()
		{
			RTContext.AssemblyResolver = new AssemblyResolver(new List<Module>(RTContext.Modules));
			RTContext.AssemblyResolver.PreloadAssemblies();						
			
			AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(RTContext.AssemblyResolve);			
		}
	}
}
