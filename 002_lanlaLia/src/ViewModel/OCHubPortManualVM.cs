using lanlaLia.Common;
using lanlaLia.Model;
using Newtonsoft.Json;
using System.IO;

namespace lanlaLia.ViewModel
{
    /// <summary>
    /// Data context of OCHubPortManualDialog: the manual RS232 port settings of an OC hub, kept in
    /// PortManualData.txt, which DeviceVM reads back before sending them.
    /// </summary>
    public class OCHubPortManualVM : ViewModelBase
    {
        public const string FileName = "PortManualData.txt";
        private readonly OCHubPortManualModel _model;

        public OCHubPortManualVM(OCHubPortManualModel model)
        {
            _model = model;
        }

        public int BauRate
        {
            get { return _model.BauRate; }
            set { if (_model.BauRate != value) { _model.BauRate = value; RaisePropertyChanged("BauRate"); } }
        }
        public int Data
        {
            get { return _model.Data; }
            set { if (_model.Data != value) { _model.Data = value; RaisePropertyChanged("Data"); } }
        }
        public string Flow
        {
            get { return _model.Flow; }
            set { if (_model.Flow != value) { _model.Flow = value; RaisePropertyChanged("Flow"); } }
        }
        public int Stop
        {
            get { return _model.Stop; }
            set { if (_model.Stop != value) { _model.Stop = value; RaisePropertyChanged("Stop"); } }
        }

        public void Save()
        {
            File.WriteAllText(FileName, JsonConvert.SerializeObject(_model));
        }
    }
}
