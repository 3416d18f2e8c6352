/*
 * Builds a two-level, lazily loaded tree of local database instances and their databases. The root
 * node discovers online instances, and each instance node lists its databases when it loads
 * children. Both loads run their query on a thread-pool thread and hand the results back through
 * the dispatcher captured on the calling thread, so child nodes are only added on that thread. A
 * failed database query collapses the instance node and resets it instead of adding anything.
 */
using Zenbevel.MsSql;
using DataExtractor.Models;
using System;
using System.Windows;
using System.Windows.Controls;

namespace DataExtractor.MainWizard.Controls
{
	/// <summary>
	/// View-model for instance node in local database tree.
	/// </summary>
	public class LocalDatabaseInstanceViewModel : DataExtractor.Models.TreeViewItemViewModel
	{
		/// <summary>
		/// Owning control; it supplies the controller, credential storage and agent credentials
		/// that the database query needs.
		/// </summary>
		LocalDatabaseTree TheControl;
		InstanceInfo TheInstanceInfo;

		public LocalDatabaseInstanceViewModel(LocalDatabaseTree control, InstanceInfo instanceInfo)
			: base(null, true)
		{
			TheControl = control;
			TheInstanceInfo = instanceInfo;
		}

		public String Name
		{
			get
			{
				return TheInstanceInfo.Name;
			}
		}

		protected override void LoadChildren()
		{
			// Captured before queuing the work, because CurrentDispatcher read on the worker would
			// create and return that worker's own dispatcher instead of the caller's.
			System.Windows.Threading.Dispatcher dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;

			System.Threading.ThreadPool.QueueUserWorkItem(delegate
			{
				DatabaseInfoCollection resultDatabases = DataExtractor.Models.Tools.GetDatabaseInfo(dispatcher, TheControl.GetController(), TheInstanceInfo, TheControl.GetCredentialStorage(), TheControl.GetAgentSqlCredentials());

				// Invoke blocks the worker until this delegate has finished on the dispatcher
				// thread.
				dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new System.Threading.ThreadStart(
				delegate
				{
					// A null result collapses and resets the node, then returns before
					// ReloadChildren, so no children are added.
					if (resultDatabases == null)
					{
						this.IsExpanded = false;
						this.ResetState();
						return;
					}

					foreach (DatabaseInfo databaseInfo in resultDatabases)
					{
						LocalDatabaseViewModel viewModel = new LocalDatabaseViewModel(databaseInfo, TheInstanceInfo);
						Children.Add(viewModel);
					}

					this.ReloadChildren();
				}

				));
			});
		}
	}


	/// <summary>
	/// View-model for list nodes in local database tree.
	/// </summary>
	public class LocalDatabaseRootViewModel : DataExtractor.Models.TreeViewItemViewModel
	{
		LocalDatabaseTree TheControl;

		public LocalDatabaseRootViewModel(LocalDatabaseTree control)
			: base(null, true)
		{
			TheControl = control;
		}


		protected override void LoadChildren()
		{
			System.Windows.Threading.Dispatcher dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;

			System.Threading.ThreadPool.QueueUserWorkItem(delegate
			{
				InstanceInfoCollection resultInstances = null;

				try
				{
					resultInstances = DataExtractor.Models.Tools.GetOnlineInstances();
				}
				catch (Exception e)
				{
					dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Threading.ThreadStart(
						delegate
						{
							this.IsExpanded = false;
							this.TheControl.ShowException(e);
						}
						));
				}

				dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Threading.ThreadStart(
				delegate
				{
					if (resultInstances != null)
					{
						foreach (InstanceInfo instanceInfo in resultInstances)
						{
							LocalDatabaseInstanceViewModel viewModel = new LocalDatabaseInstanceViewModel(TheControl, instanceInfo);
							Children.Add(viewModel);
						}
					}

					this.ReloadChildren();
				}

				));
			});
		}
	}
}
