/*
 * Groups every assembly loaded in the current AppDomain by simple name and keeps only the names
 * that have more than one loaded assembly, such as two versions or one file loaded from two paths.
 * Hooked to AssemblyLoad, it rebuilds this map from scratch on every load. HasConflict and the
 * message methods read the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;

namespace FISCA
{
	internal class AssemblyConflictDetector
	{
		/// <summary>
		/// Static, so every instance shares one map; it stays null until the first Detect.
		/// </summary>
		static internal Dictionary<string, List<Assembly>> DuplicateLoadAssemblies { get; set; }

		public void Detect()
		{
			DuplicateLoadAssemblies = new Dictionary<string, List<Assembly>>();
			foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
			{
				string name = asm.GetName().Name;
				if (!DuplicateLoadAssemblies.ContainsKey(name))
					DuplicateLoadAssemblies.Add(name, new List<Assembly>());
				DuplicateLoadAssemblies[name].Add(asm);
			}
			// Iterates over a copy because removing entries from the dictionary while enumerating
			// it would throw.
			foreach (KeyValuePair<string, List<Assembly>> data in new Dictionary<string, List<Assembly>>(DuplicateLoadAssemblies))
				if (data.Value.Count <= 1) DuplicateLoadAssemblies.Remove(data.Key);
		}

		public void Detect(object sender, AssemblyLoadEventArgs args)
		{
			Detect();
		}

		public bool HasConflict { get { return DuplicateLoadAssemblies != null && DuplicateLoadAssemblies.Count > 0; } }

		/// <summary>
		/// Needs Detect to have run, since the map is null before that; returns an empty string
		/// when no name is duplicated.
		/// </summary>
		public string GetConflictMessage()
		{
			StringBuilder message = new StringBuilder();
			if (DuplicateLoadAssemblies.Count > 0)
			{
				message.AppendLine("系統偵測到程式庫衝突：");
				foreach (KeyValuePair<string, List<Assembly>> data in DuplicateLoadAssemblies)
				{
					message.AppendLine("名稱：" + data.Key);
					message.AppendLine();
					foreach(Assembly asm in data.Value)
					{
						message.AppendLine("完整名稱：" + asm.GetName().FullName);
						message.AppendLine("載入路徑：" + asm.Location);
						message.AppendLine();
					}
				}
			}
			return message.ToString();
		}

		public void DisplayConflictMessage()
		{
			// A Windows Forms message box: WPF's is not available on Mono.
			if (HasConflict) System.Windows.Forms.MessageBox.Show(GetConflictMessage());
		}
	}
}
