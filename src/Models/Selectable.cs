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
            set { SetProperty(ref _isSelected, value); }
        }

        public Selectable(T data, bool isSelected = false)
        {
            _data = data;
            _isSelected = isSelected;
        }
    }
}
