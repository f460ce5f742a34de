/*
 * Provides small bindable view models for selection UIs: a cell in a 10-by-5 grid that has a flat
 * index and X/Y coordinates, a selectable entry that wraps a device view model, and a node in a
 * group tree that has a parent, children and an expanded state. Most setters raise change
 * notifications only when the value changes; the setters of the tree node's title, expanded state,
 * selection and group raise them on every assignment.
 */
using lanlaLia.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace lanlaLia.ViewModel {
	/// <summary>
	/// The flat index and the X/Y coordinates are set separately, and nothing here keeps them
	/// consistent with each other.
	/// </summary>
	public class SelectBoxItemVM : ViewModelBase {
		private Boolean _isSelected;
		private Int32 _indexNumber;			// Start from 0 to 49, in total of 50
		private Int32 _index_X;				// Along from left to right, start from 0 to 9, in total of 10
		private Int32 _index_Y;				// Along from top to bottom, start from 0 to 4, in total of 5

		public SelectBoxItemVM() {
			Init();
		}

		public Boolean IsSelected {
			get { return _isSelected; }
			set {
				if (_isSelected != value) {
					_isSelected = value;
					RaisePropertyChanged("IsSelected");
				}
			}
		}

		public Int32 IndexNumber {
			get { return _indexNumber; }
			set {
				if (_indexNumber != value) {
					_indexNumber = value;
					RaisePropertyChanged("IndexNumber");
				}
			}
		}
		public Int32 Index_X {
			get { return _index_X; }
			set {
				if (_index_X != value) {
					_index_X = value;
					RaisePropertyChanged("Index_X");
				}
			}
		}
		public Int32 Index_Y {
			get { return _index_Y; }
			set {
				if (_index_Y != value) {
					_index_Y = value;
					RaisePropertyChanged("Index_Y");
				}
			}
		}

		/// <summary>
		/// Gives a debug label such as "12:(2,1)" for IndexNumber 12, Index_X 2 and Index_Y 1.
		/// </summary>
		public override string ToString() {
			return String.Format("{0}:({1},{2})", IndexNumber, Index_X, Index_Y);
		}

		private void Init() {

		}
	}
	/// <summary>
	/// Pairs a display name and a selection flag with the device it stands for. The name is not
	/// derived from OrigDevice.
	/// </summary>
	public class SelectDeviceItem : ViewModelBase {
		private DeviceVM _origDevice;
		private Boolean _isSelected;
		private String _name;

		public SelectDeviceItem(){

		}
		public Boolean IsSelected {
			get { return _isSelected; }
			set {
				if (_isSelected != value) {
					_isSelected = value;
					RaisePropertyChanged("IsSelected");
				}
			}
		}
		public String Name {
			get { return _name; }
			set {
				if (_name != value) {
					_name = value;
					RaisePropertyChanged("Name");
				}
			}
		}
		public DeviceVM OrigDevice {
			get { return _origDevice; }
			set {
				if (_origDevice != value) {
					_origDevice = value;
					RaisePropertyChanged("OrigDevice");
				}
			}
		}
	}
	/// <summary>
	/// A tree node for choosing groups. Parent and Children are plain properties with no
	/// notifications, so replacing them does not update bound views.
	/// </summary>
	public class SelectGroupVM : ViewModelBase {
		private bool isExpanded;
		private bool isSelected;
		private GroupTagVM _realGroupVM;
		private Boolean _isEmptyViewModel;
		private String _title;

		/// <summary>
		/// New nodes start expanded with an empty child list, and Parent stays null until the
		/// caller sets it.
		/// </summary>
		public SelectGroupVM() {
			Children = new List<SelectGroupVM>();
			IsExpanded = true;
		}

		public SelectGroupVM Parent { get; set; }
		public List<SelectGroupVM> Children { get; set; }

		public String Title {
			get { return _title; }
			set { _title = value; RaisePropertyChanged("Title"); }
		}

		public bool IsExpanded {
			get { return isExpanded; }
			set { isExpanded = value; RaisePropertyChanged("IsExpanded"); }
		}
		public Boolean IsEmptyViewModel {
			get { return _isEmptyViewModel; }
			set {
				if (_isEmptyViewModel != value) {
					_isEmptyViewModel = value;
					RaisePropertyChanged("IsEmptyViewModel");
				}
			}
		}
		/// <summary>
		/// A placeholder node always reports itself as not selected, even after true has been
		/// stored. The setter still stores the value and raises a notification.
		/// </summary>
		public bool IsSelected {
			get { if (IsEmptyViewModel) { return false; } else  return isSelected; }
			set { isSelected = value;  RaisePropertyChanged("IsSelected"); }
		}
		/// <summary>
		/// The real tag group that this node stands for. It is set by the caller.
		/// </summary>
		public GroupTagVM RealGroupVM {
			get { return _realGroupVM; }
			set { _realGroupVM = value; RaisePropertyChanged("RealGroupVM"); }
		}
	}

}
