/*
 * One licensed machine id, serialized as an "id" element, that raises PropertyChanged whenever the
 * id is set. The validator matches this id against the machine UUID.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace Evmeto.Management.Common.DotNet.Model
{
    [XmlType]
    public class Server : INotifyPropertyChanged
    {
        #region Constructor

        public Server() { Id = string.Empty; }

        #endregion

        private string _id;

        #region Properties

        [XmlElement("id")]
        public string Id
        {
            get { return _id; }
            // Raises the event on every assignment, even when the value is unchanged.
            set
            {
                _id = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region INotifyPropertyChanged implementation

        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
        /// <summary>
        /// Called without an argument from the setter, so listeners get a null property name.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName = null)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
