/*
 * Base tree-node view model whose expand, select, check and enable flags raise PropertyChanged. A
 * lazily loaded node starts with a single placeholder child, and its first expansion calls
 * LoadChildren once. Subclasses add real children and call ReloadChildren, possibly later from a
 * dispatcher callback. UpdateSelectState and UpdateCheckState are hooks run when those flags
 * actually change. ResetState restores the placeholder so the next expansion loads again.
 */
namespace DataExtractor.Models {
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;

    /// <summary>
    /// Base class for all ViewModel classes displayed by TreeViewItems.  
    /// This acts as an adapter between a raw data object and a TreeViewItem.
    /// </summary> 
    public class TreeViewItemViewModel : INotifyPropertyChanged {
        #region Data

        /// <summary>
        /// Stays null on nodes made by the parameterless constructor, such as the default
        /// placeholder.
        /// </summary>
        TreeViewItemViewModel DummyChild;

        ObservableCollection<TreeViewItemViewModel> _children;
        readonly TreeViewItemViewModel _parent;

        bool _isExpanded;
        bool _isSelected;
        bool _isChecked;
        bool _isEnabled;
        bool _loadChildrenAlreadyRequested;
        #endregion // Data

        #region Construction

        /// <summary>
        /// MakeLoadingIndicatorItem is virtual and runs before any subclass constructor body, so an
        /// override cannot rely on fields the subclass assigns there.
        /// </summary>
        protected TreeViewItemViewModel(TreeViewItemViewModel parent, bool lazyLoadChildren) {
            _parent = parent;

            _children = new ObservableCollection<TreeViewItemViewModel>();
            _isEnabled = true;
            DummyChild = MakeLoadingIndicatorItem();
            if (lazyLoadChildren) {
                _children.Add(DummyChild);
            }
        }

        protected TreeViewItemViewModel() {
        }
        #endregion // Construction

        #region Presentation Members

        public ObservableCollection<TreeViewItemViewModel> Children {
            get { return _children; }
        }

        /// <summary>
        /// True only while the placeholder is the sole child; once real children sit beside it this
        /// turns false.
        /// </summary>
        public bool HasDummyChild {
            get {
                return Children != null
                    && Children.Count == 1
                    && Children[0] == DummyChild;
            }
        }

        public bool IsExpanded {
            get { return _isExpanded; }
            set {
                if (value != _isExpanded) {
                    _isExpanded = value;
                    OnPropertyChanged("IsExpanded");
                }

                // Expand all the way up to the root.
                if (_isExpanded && _parent != null)
                    _parent.IsExpanded = true;

                // Lazy load the child items, if necessary.
                if (HasDummyChild) {
                    // The request flag limits LoadChildren to one call even if expansion toggles
                    // before asynchronous loading finishes; ResetState clears it.
                    if (value && !_loadChildrenAlreadyRequested) {
                        _loadChildrenAlreadyRequested = true;
                        LoadChildren();
                    }
                    // Reached only when LoadChildren added children synchronously, since the
                    // placeholder was the sole child just above.
                    if (Children.Count > 1) {
                        Children.Remove(DummyChild);
                    }
                }
            }
        }

        public bool IsSelected {
            get {
                // The placeholder never reports itself as selected. Only a placeholder has no
                // placeholder of its own.
                if (DummyChild == null) {
                    return false;
                }
                return _isSelected;
            }
            set {
                // The hook runs only on a real change and before observers are notified, so
                // handlers see its effects.
                if (value != _isSelected) {
                    _isSelected = value;
                    UpdateSelectState();
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        public bool IsChecked {
            get { return _isChecked; }
            set {
                if (value != _isChecked) {
                    _isChecked = value;
                    // UpdateCheckState runs before PropertyChanged, and it sees the new value.
                    UpdateCheckState();
                    OnPropertyChanged("IsChecked");
                }
            }
        }

        public bool IsEnabled {
            get { return _isEnabled; }
            set {
                if (value != _isEnabled) {
                    _isEnabled = value;
                    OnPropertyChanged("IsEnabled");
                }
            }
        }

        protected virtual void LoadChildren() {
        }

        protected virtual bool HasChildren() {
            return true;
        }

        protected virtual void UpdateCheckState() {
        }

        protected virtual void UpdateSelectState() {
        }
        protected virtual TreeViewItemViewModel MakeLoadingIndicatorItem() {
            return new TreeViewItemViewModel();
        }

        protected TreeViewItemViewModel GetLoadingIndicator() {
            return DummyChild;
        }

        public TreeViewItemViewModel Parent {
            get { return _parent; }
        }
        #endregion // Presentation Members

        #region Public methods

        /// <summary>
        /// Removes the placeholder after subclass loading; does nothing if it is already gone.
        /// </summary>
        public void ReloadChildren() {
            Children.Remove(DummyChild);
        }

        /// <summary>
        /// Drops loaded children and restores the placeholder unless it is already the sole child,
        /// and re-arms the next expansion to call LoadChildren.
        /// </summary>
        public void ResetState() {
            if (HasDummyChild == false) {
                _children.Clear();
                _children.Add(DummyChild);
            }
            _loadChildrenAlreadyRequested = false;
           }
        #endregion

        #region INotifyPropertyChanged members
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
