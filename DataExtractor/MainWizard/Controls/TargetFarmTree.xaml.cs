/*
 * Shows a lazily loaded farm hierarchy for choosing an extraction target. The root lists
 * document-container root objects as web-service nodes; their children become web-application
 * nodes, then site-collection nodes, then leaf site nodes. Each expandable level fetches its
 * children through the control on a thread-pool thread. A failure is passed to the controller's
 * critical-error display and collapses the node; otherwise children are added and ReloadChildren
 * is called on the dispatcher thread. The control holds the wizard model and controller that every
 * node reaches through it. Only site and site-collection selections are exposed as
 * SelectedFarmObject.
 */
using Zenbevel.Sharepoint.Client;
using DataExtractor.Models;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace DataExtractor.MainWizard.Controls
{
	/// <summary>
	/// Interaction logic for TargetFarmTree.xaml
	/// </summary>
	public partial class TargetFarmTree : System.Windows.Controls.UserControl
	{
		public event System.EventHandler SelectionChanged;

		MainWizardController TheController;
		MainWizardModel TheModel;
		FarmRootViewModel TheViewModel;
		Zenbevel.Sharepoint.Client.FarmObject TheSelectedFarmObject;
	

		public TargetFarmTree()
		{
			InitializeComponent();
		}

		public void SetController(MainWizardController controller)
		{
			TheController = controller;
		}

		/// <summary>
		/// Creates and expands the root. The model must be set here before any node loads, because
		/// child lookups and the extraction list both come from it.
		/// </summary>
		public void SetDataModel(MainWizardModel model)
		{
			TheModel = model;

			TheViewModel = new FarmRootViewModel(this);
			this.DataContext = TheViewModel;
			TheViewModel.IsExpanded = true;
		}

		public void Reset()
		{
		}

		public Zenbevel.Sharepoint.Client.FarmObject SelectedFarmObject
		{
			get
			{
				return TheSelectedFarmObject;
			}
		}

		/// <summary>
		/// Children are always looked up in the model's default farm, whatever farm object is
		/// passed in.
		/// </summary>
		public Zenbevel.Sharepoint.Client.FarmObjectCollection GetFarmObjectChildren(Zenbevel.Sharepoint.Client.FarmObject farmObject)
		{
			return TheModel.GetFarmObjectChildren(TheModel.DefaultFarm, farmObject);
		}

		public Zenbevel.Sharepoint.Client.FarmObjectCollection GetDocumentContainerRootFarmObjects()
		{
			return TheModel.GetDocumentContainerRootFarmObjects();
		}

		public List<ObjectToExtract> GetObjectsToExtract()
		{
			return TheModel.ObjectsToExtract;
		}

		
		/// <summary>
		/// Reached from the nodes' error delegates, which run on the dispatcher thread.
		/// </summary>
		public void ShowException(Exception e)
		{
			TheController.DisplayCriticalError(e);
		}

		private void TreeView_OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<Object> e)
		{
			// Root, web-service and web-application nodes fall through to the final branch and
			// clear the selection, just as an empty selection does.
			if (this.TheTreeView.SelectedItem == null)
			{
				TheSelectedFarmObject = null;
			}
			else if (this.TheTreeView.SelectedItem is FarmSiteViewModel)
			{
				TheSelectedFarmObject = (TheTreeView.SelectedItem as FarmSiteViewModel).FarmObject;
			}
			else if (this.TheTreeView.SelectedItem is FarmSiteCollectionViewModel)
			{
				TheSelectedFarmObject = (TheTreeView.SelectedItem as FarmSiteCollectionViewModel).FarmObject;
			}
			else
			{
				TheSelectedFarmObject = null;
			}

			this.SelectionChanged(this, EventArgs.Empty);
		}
	}


	/// <summary>
	/// Leaf node for a site; it is built with false and has no LoadChildren override.
	/// </summary>
	public class FarmSiteViewModel : DataExtractor.Models.TreeViewItemViewModel
	{
		FarmObject TheFarmObject;

		public FarmSiteViewModel(FarmObject farmObject)
			: base(null, false)
		{
			TheFarmObject = farmObject;
		}

		public String Name
		{
			get
			{
				return DataExtractor.Models.Tools.FormatFarmObjectName(TheFarmObject);
			}
		}

		public FarmObject FarmObject
		{
			get
			{
				return TheFarmObject;
			}
		}
	}

	public class FarmSiteCollectionViewModel : DataExtractor.Models.TreeViewItemViewModel
	{
		TargetFarmTree TheControl;
		FarmObject TheFarmObject;

		/// <summary>
		/// Runs on the dispatcher thread inside the web-application node's posted delegate, so the
		/// extraction list is read there.
		/// </summary>
		public FarmSiteCollectionViewModel(TargetFarmTree control, FarmObject farmObject)
			: base(null, true)
		{
			TheControl = control;
			TheFarmObject = farmObject;

			// Stays true unless some entry in the whole extraction list is a Web object or is
			// named Root Site, ignoring case. For example, a list holding one Web entry sets it to
			// false, and ReloadChildren then runs here in the constructor before any children
			// exist. An empty list leaves it true and makes no call. The loop does not stop at the
			// first match.
			bool reload = true;

			foreach (ObjectToExtract ote in TheControl.GetObjectsToExtract())
			{
				if (ote.TheFarmObject.FarmObjectType == FarmObject.ObjectType.Web || ote.TheFarmObject.Name.Equals("Root Site", StringComparison.OrdinalIgnoreCase))
				{
					reload = false; // When a site collection is home to a site that is configured to be extracted, SharePoint does not allow us to extract the site collection so we cannot navigate down
				}
			}

			if(!reload)
				ReloadChildren();
		}

		public String Name
		{
			get
			{
				return DataExtractor.Models.Tools.FormatFarmObjectName(TheFarmObject);
			}
		}

		public FarmObject FarmObject
		{
			get
			{
				return TheFarmObject;
			}
		}

		protected override void LoadChildren()
		{
			// Same pattern as the other farm nodes: the dispatcher is captured on the calling
			// thread, the child query runs on a pool thread, and results come back through
			// BeginInvoke, so the worker never waits.
			System.Windows.Threading.Dispatcher dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;

			System.Threading.ThreadPool.QueueUserWorkItem(delegate
			{
				Zenbevel.Sharepoint.Client.FarmObjectCollection farmObjects = null;

				try
				{
					farmObjects = TheControl.GetFarmObjectChildren(TheFarmObject);
				}
				catch (Exception e)
				{
					// Both posts use Background priority, so they run in the order posted. The
					// collapse and error display run first, and the second delegate then finds
					// farmObjects null and only calls ReloadChildren.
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
					if (farmObjects != null)
					{
						foreach (FarmObject farmObject in farmObjects)
						{
							// Sites are leaves and get no control reference.
							FarmSiteViewModel viewModel = new FarmSiteViewModel(farmObject);
							Children.Add(viewModel);
						}
					}

					this.ReloadChildren();
				}

				));
			});
		}
	}

	/// <summary>
	/// Web-application node; its children become site-collection nodes, and each of those scans the
	/// extraction list when it is constructed.
	/// </summary>
	public class FarmWebAppViewModel : DataExtractor.Models.TreeViewItemViewModel
	{
		TargetFarmTree TheControl;
		FarmObject TheFarmObject;

		public FarmWebAppViewModel(TargetFarmTree control, FarmObject farmObject)
			: base(null, true)
		{
			TheControl = control;
			TheFarmObject = farmObject;
		}

		public String Name
		{
			get
			{
				return DataExtractor.Models.Tools.FormatFarmObjectName(TheFarmObject);
			}
		}

		public FarmObject FarmObject
		{
			get
			{
				return TheFarmObject;
			}
		}

		protected override void LoadChildren()
		{
			System.Windows.Threading.Dispatcher dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;

			System.Threading.ThreadPool.QueueUserWorkItem(delegate
			{
				Zenbevel.Sharepoint.Client.FarmObjectCollection farmObjects = null;

				try
				{
					farmObjects = TheControl.GetFarmObjectChildren(TheFarmObject);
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
					if (farmObjects != null)
					{
						foreach (FarmObject farmObject in farmObjects)
						{
							// Each constructor call walks the full extraction list, so the work
							// here grows with the list length times the number of children.
							FarmSiteCollectionViewModel viewModel = new FarmSiteCollectionViewModel(TheControl, farmObject);
							Children.Add(viewModel);
						}
					}

					this.ReloadChildren();
				}

				));
			});
		}
	}

	/// <summary>
	/// Web-service node, the first level under the root; its children become web-application nodes.
	/// </summary>
	public class FarmWebServiceViewModel : DataExtractor.Models.TreeViewItemViewModel
	{
		TargetFarmTree TheControl;
		FarmObject TheFarmObject;

		public FarmWebServiceViewModel(TargetFarmTree control, FarmObject farmObject)
			: base(null, true)
		{
			TheControl = control;
			TheFarmObject = farmObject;
		}

		public String Name
		{
			get
			{
				return DataExtractor.Models.Tools.FormatFarmObjectName(TheFarmObject);
			}
		}

		public FarmObject FarmObject
		{
			get
			{
				return TheFarmObject;
			}
		}

		protected override void LoadChildren()
		{
			System.Windows.Threading.Dispatcher dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;

			System.Threading.ThreadPool.QueueUserWorkItem(delegate
			{
				Zenbevel.Sharepoint.Client.FarmObjectCollection farmObjects = null;

				try
				{
					farmObjects = TheControl.GetFarmObjectChildren(TheFarmObject);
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
					if (farmObjects != null)
					{
						foreach (FarmObject farmObject in farmObjects)
						{
							FarmWebAppViewModel viewModel = new FarmWebAppViewModel(TheControl, farmObject);
							Children.Add(viewModel);
						}
					}

					this.ReloadChildren();
				}

				));
			});
		}
	}


	/// <summary>
	/// Root node bound as the DataContext; it has no name or farm object of its own.
	/// </summary>
	public class FarmRootViewModel : DataExtractor.Models.TreeViewItemViewModel
	{
		TargetFarmTree TheControl;

		public FarmRootViewModel(TargetFarmTree control)
			: base(null, true)
		{
			TheControl = control;
		}


		protected override void LoadChildren()
		{
			System.Windows.Threading.Dispatcher dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;

			System.Threading.ThreadPool.QueueUserWorkItem(delegate
			{
				Zenbevel.Sharepoint.Client.FarmObjectCollection farmObjects = null;

				try
				{
					// Unlike the lower levels, the root asks the model for the root objects rather
					// than for the children of a given farm object.
					farmObjects = TheControl.GetDocumentContainerRootFarmObjects();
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
					if (farmObjects != null)
					{
						foreach (FarmObject farmObject in farmObjects)
						{
							FarmWebServiceViewModel viewModel = new FarmWebServiceViewModel(TheControl, farmObject);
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
