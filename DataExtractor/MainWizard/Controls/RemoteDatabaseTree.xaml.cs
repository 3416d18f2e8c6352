/*
 * Hosts a tree of the databases on one remote instance, the one currently selected in the wizard
 * model. SetDataModel builds the root node, binds it as the DataContext and expands it. When the
 * root loads children, it queries databases on a thread-pool thread using the control's
 * controller, credentials and instance, then adds one leaf node per database on the dispatcher
 * thread. Selecting a leaf exposes its database through SelectedDatabase and raises
 * SelectionChanged; selecting anything else clears it.
 */
using Zenbevel.MsSql;
using DataExtractor.Models;
using System;
using System.Windows;
using System.Windows.Controls;

namespace DataExtractor.MainWizard.Controls
{
	/// <summary>
	/// Interaction logic for RemoteDatabaseTree.xaml
	/// </summary>
	public partial class RemoteDatabaseTree : UserControl
	{
		public event EventHandler SelectionChanged;

		MainWizardController TheController;
		MainWizardModel TheModel;
		RemoteDatabaseRootViewModel TheViewModel;
		Zenbevel.MsSql.DatabaseInfo TheSelectedDatabase;
	

		public RemoteDatabaseTree()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The root's background load reads the controller through GetController, so it needs to be
		/// set before the root loads.
		/// </summary>
		public void SetController(MainWizardController controller)
		{
			TheController = controller;
		}

		/// <summary>
		/// Must come before any read of CredentialStorage, AgentSqlCredentials or InstanceInfo,
		/// since all three dereference the model.
		/// </summary>
		public void SetDataModel(MainWizardModel model)
		{
			TheModel = model;

			TheViewModel = new RemoteDatabaseRootViewModel(this);
			this.DataContext = TheViewModel;
			TheViewModel.IsExpanded = true;
		}

		public void Reset()
		{
		}

		public Zenbevel.MsSql.DatabaseInfo SelectedDatabase
		{
			get
			{
				return TheSelectedDatabase;
			}
		}

		public MainWizardController GetController()
		{
			return TheController;
		}

		public CredentialStorage CredentialStorage
		{
			get
			{
				return TheModel.CredentialStorage;
			}
		}

		public Zenbevel.MsSql.Credentials AgentSqlCredentials
		{
			get
			{
				return TheModel.AgentSqlCredentials;
			}
		}

		/// <summary>
		/// Read from the model on every access, so it follows the model's current selection rather
		/// than a value fixed when the control was set up.
		/// </summary>
		public Zenbevel.MsSql.InstanceInfo InstanceInfo
		{
			get
			{
				return TheModel.SelectedRemoteInstanceInfo;
			}
		}

		private void TreeView_OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<Object> e)
		{
			// Cleared first, so that selecting the root node, or having nothing selected, yields
			// null.
			TheSelectedDatabase = null;

			if (this.TheTreeView.SelectedItem != null && this.TheTreeView.SelectedItem is RemoteDatabaseViewModel)
			{
				TheSelectedDatabase = (TheTreeView.SelectedItem as RemoteDatabaseViewModel).DatabaseInfo;
			}

			this.SelectionChanged(this, EventArgs.Empty);
		}
	}


	/// <summary>
	/// Leaf node holding one database and the instance it belongs to. It is built with false and
	/// has no LoadChildren override.
	/// </summary>
	public class RemoteDatabaseViewModel : DataExtractor.Models.TreeViewItemViewModel
	{
		RemoteDatabaseTree TheControl;
		DatabaseInfo TheDatabaseInfo;
		InstanceInfo TheInstanceInfo;

		public RemoteDatabaseViewModel(RemoteDatabaseTree control, DatabaseInfo databaseInfo, InstanceInfo instanceInfo)
			: base(null, false)
		{
			TheControl = control;
			TheDatabaseInfo = databaseInfo;
			TheInstanceInfo = instanceInfo;
		}

		public String Name
		{
			get
			{
				return TheDatabaseInfo.Name;
			}
		}

		public DatabaseInfo DatabaseInfo
		{
			get
			{
				return TheDatabaseInfo;
			}
		}

		public InstanceInfo InstanceInfo
		{
			get
			{
				return TheInstanceInfo;
			}
		}
	}


	public class RemoteDatabaseRootViewModel : DataExtractor.Models.TreeViewItemViewModel
	{
		RemoteDatabaseTree TheControl;

		public RemoteDatabaseRootViewModel(RemoteDatabaseTree control)
			: base(null, true)
		{
			TheControl = control;
		}


		protected override void LoadChildren()
		{
			System.Windows.Threading.Dispatcher dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;

			System.Threading.ThreadPool.QueueUserWorkItem(delegate
			{
				// The instance and credentials are read from the control at the moment the worker
				// runs, not when LoadChildren was called.
				DatabaseInfoCollection resultDatabases = DataExtractor.Models.Tools.GetDatabaseInfo(dispatcher, TheControl.GetController(), TheControl.InstanceInfo, TheControl.CredentialStorage, TheControl.AgentSqlCredentials);

				dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new System.Threading.ThreadStart(
				delegate
				{
					// Unlike the local instance node, a null result here still reaches
					// ReloadChildren after the collapse and reset.
					if (resultDatabases == null)
					{
						this.IsExpanded = false;
						this.ResetState();
					}
					else
					{
						foreach (DatabaseInfo databaseInfo in resultDatabases)
						{
							// InstanceInfo is read again from the model here, on the dispatcher
							// thread, once for each child.
							RemoteDatabaseViewModel viewModel = new RemoteDatabaseViewModel(TheControl, databaseInfo, TheControl.InstanceInfo);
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
