/*
 * Holds one connector row for display: a licence number and a caption naming its kind. Each setter
 * raises PropertyChanged with the property's name, but only when the new string differs from the
 * stored one. Setting the same value again therefore notifies no one.
 */
using System.ComponentModel;
using System.Reflection;

namespace Telrirex.Licensing.ViewModels
{
    [Obfuscation(Exclude = true)]
    internal class ConnectorViewModel : INotifyPropertyChanged
    {
        private string myConnectorNumber;
        private string myConnectorType;

        public string ConnectorNumber
        {
            get { return this.myConnectorNumber; }
            set
            {
                // This is an ordinal string comparison, so a change of letter case alone still
                // counts as a change and is raised.
                if (this.myConnectorNumber != value)
                {
                    this.myConnectorNumber = value;
                    this.OnPropertyChanged("ConnectorNumber");
                }
            }
        }

        public string ConnectorType
        {
            get { return this.myConnectorType; }
            set
            {
                if (this.myConnectorType != value)
                {
                    this.myConnectorType = value;
                    this.OnPropertyChanged("ConnectorType");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
