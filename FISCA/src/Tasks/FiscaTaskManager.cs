/*
 * Runs queued FiscaTasks one at a time on the thread that created the manager. QueueTask enqueues
 * a task and, if no chain is running, starts one from the thread pool. Every task executes on the
 * dispatcher thread through Invoke and then calls TryRunNext. A task left unsuccessful makes a
 * pool thread wait on its event, then marshal back to continue.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;

namespace FISCA.Tasks
{
	class FiscaTaskManager
	{
		private Queue<FiscaTask> Tasks { get; set; }
		private Control Dispatcher { get; set; }
		private bool Running { get; set; }

		public FiscaTaskManager()
		{
			this.Tasks = new Queue<FiscaTask>();
			this.Dispatcher = new Control();
			//控制項在被第一次使用前，一定要先對控制項呼叫Handle屬性，
			//否則控制項會在自己被使用的thread中會自動呼叫CreateHandle，
			//但我們希望所有對Dispatcher的呼叫都在main thread中。
			IntPtr h = Dispatcher.Handle;
			this.Running = false;
		}

		public void QueueTask(FiscaTask task)
		{
			Tasks.Enqueue(task);
			Run();
		}

		public void QueueTask(Action action)
		{
			Tasks.Enqueue(new DelegateTask(action));
			Run();
		}

		private void Run()
		{
			if (Running)
				return;

			Running = true;

			ThreadPool.QueueUserWorkItem(
				delegate(object state)
				{
					TryRunNext(null);
				});
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		internal void TryRunNext(FiscaTask previous)
		{            
			// Running becomes false only when the queue is empty after a task, so a later
			// QueueTask starts a new chain.
			if(Tasks.Count > 0)
			{//佇列中仍有工作等待執行								
				if (previous != null && previous.Success == false)
				{//上一個task失敗
					ThreadPool.QueueUserWorkItem(
						delegate(object state)
						{
							previous.SyncEvent.WaitOne();//等待上一個工作執行成功
							// Null skips the success check, because the previous task has now
							// succeeded.
							Dispatcher.Invoke(new Action<FiscaTask>(TryRunNext), new object[] { null });
						}
						, null);
				}
				else
				{
					RunNext();
				}
			}
			else
			{
				Running = false;//沒有工作了，所以將running設為false
			}
		}

		internal void RunNext()
		{
			if (Dispatcher.InvokeRequired)
			{
				Dispatcher.Invoke(new Action(RunNext));
				return;
			}

			FiscaTask task = Tasks.Dequeue();
			task.SetManager(this);
			task.ExecuteInternal();
		}

		private class DelegateTask : FiscaTask
		{
			private Action Action { get; set; }

			public DelegateTask(Action action)
			{
				this.Action = action;
			}

			public override void Execute()
			{
				this.Action.Invoke();
			}
		}
	}
}
