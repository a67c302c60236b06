using Prism.Mvvm;

namespace ChatPointX.Models
{
    /// <summary>
    /// A list row that can be selected.
    /// </summary>
    public class Selectable<T> : BindableBase
    {
        private T _data;
        public T Data
        {
            get { return _data; }
            set { SetProperty(ref _data, value); }
        }

        private bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set { SetProperty(ref _isSelected, value, () => { RaisePropertyChanged(nameof(Selected)); _selectionChanged?.Invoke(this); }); }
        }

        /// <summary>The name the list pages and their row triggers use for IsSelected.</summary>
        public bool Selected
        {
            get { return IsSelected; }
            set { IsSelected = value; }
        }

        public Selectable(T data, bool isSelected = false)
        {
            _data = data;
            _isSelected = isSelected;
        }

        private readonly System.Action<Selectable<T>> _selectionChanged;

        /// <summary>selectionChanged is called after each change of the selection.</summary>
        public Selectable(T data, bool isSelected, System.Action<Selectable<T>> selectionChanged) : this(data, isSelected)
        {
            _selectionChanged = selectionChanged;
        }
    }
}
