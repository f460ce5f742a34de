using System.Collections.Generic;
using System.ComponentModel;

namespace lanlaLia.Common
{
    /// <summary>
    /// Base for bindable view models. Each property name gets one PropertyChangedEventArgs, which
    /// is reused for every later change to that property.
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged
    {
        /// <summary>
        /// Cache PropertyChangedEventArgs
        /// </summary>
        private readonly Dictionary<string, PropertyChangedEventArgs> _cacheEventArgs;

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewModelBase"/> class.
        /// </summary>
        protected ViewModelBase()
        {
            _cacheEventArgs = new Dictionary<string, PropertyChangedEventArgs>();
        }

        /// <summary>
        /// ViewModel의 값이 변경 되었을 때 호출.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Property값 변경 시 View에 알려주기 위한 함수.
        /// </summary>
        /// <param name="propertyName"> Model에서 변경된 Property 이름 </param>
        protected void RaisePropertyChanged(string propertyName)
        {
            // The cache is a plain Dictionary, so raising from several threads at once is not
            // supported. A null name throws here instead of signalling all properties.
            if (!_cacheEventArgs.TryGetValue(propertyName, out var eventArgs))
            {
                eventArgs = new PropertyChangedEventArgs(propertyName);
                _cacheEventArgs.Add(propertyName, eventArgs);
            }

            OnPropertyChanged(eventArgs);
        }

        /// <summary>
        /// Property가 변경되면 이벤트를 발생 시킴.
        /// </summary>
        /// <param name="args"> Property의 Attribute </param>
        protected void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            this.PropertyChanged?.Invoke(this, args);
        }
    }
}
