/*
 * Base class for a queued startup step. ExecuteInternal creates a signaled event, marks success,
 * runs Execute and then asks the manager for the next step. A step that leaves Success false makes
 * the manager wait on that event until Success is set true later.
 */
using System.ComponentModel;
using System.Threading;

namespace FISCA.Tasks
{
	abstract class FiscaTask
	{
		public abstract void Execute();
		private bool _success = false;

		protected FiscaTaskManager Manager { get; private set; }

		[EditorBrowsable(EditorBrowsableState.Never)]
		internal void SetManager(FiscaTaskManager manager)
		{
			Manager = manager;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		internal void ExecuteInternal()
		{
			SyncEvent = new ManualResetEvent(true);
			Success = true;
			Execute();
			Manager.TryRunNext(this);
		}

		public bool Success
		{
			set {
				if (value)
					SyncEvent.Set(); //<== 切換至有號誌的狀態

				else
					SyncEvent.Reset();//<== 切換至沒有號誌的狀態

				_success = value; }
			get { return _success; }
		}

		internal ManualResetEvent SyncEvent { get; set; }
	}
}
