using System;
using System.Xml.Serialization;

namespace LorlaVel.VSF.DataStore
{
    /// <summary>
    /// Names a data source and the type that serves it; the type is created with this definition
    /// passed to its constructor.
    /// </summary>
    [XmlRoot("DataSource")]
    public class DataSourceDefinition
    {
        private DataProviderBase _dataSource;

        [XmlAttribute]
        public string Name { get; set; }

        /// <summary>
        /// Assembly-qualified name of the data source's type.
        /// </summary>
        [XmlAttribute]
        public string Type { get; set; }

        [XmlIgnore]
        public DataProviderBase DataSource
        {
            get
            {
                lock (this)
                {
                    if (_dataSource == null)
                    {
                        _dataSource = (DataProviderBase)Activator.CreateInstance(System.Type.GetType(Type, true), this);
                    }
                    return _dataSource;
                }
            }
        }
    }
}
