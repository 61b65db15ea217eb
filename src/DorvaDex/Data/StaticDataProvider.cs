using System.Collections.Generic;
using System.Linq;

namespace DorvaDex.Data
{
    /// <summary>
    /// This class acts as a way to represent static data.  These static assets typically are stored in XML
    /// where we parse them into typed lists.
    /// This class has basic find, select and refresh functionalities, but was intended to be used to initialize
    /// and manage large amounts of static data where its not necassary to create a new domain for the provider.
    /// </summary>
    /// <typeparam name="DataModel">XmlObject that has a data tag and is identified through an integer ID.</typeparam>
    public class StaticDataProvider<DataModel, DataMapper> : IDataProvider<DataModel> where DataModel: XmlObject where DataMapper: IDataMapper, new()
    {
        /// <summary>
        /// The list of static data mapped from the XML.
        /// </summary>
        private List<DataModel> _dataSource;

        private readonly string _xmlData;


        /// <summary>
        /// Constructor to create StaticDataProvider
        /// </summary>
        /// <param name="xmlData">XML representation of data</param>
        public StaticDataProvider(string xmlData)
        {
            _xmlData = xmlData;
            // Parsing happens at construction, so malformed XML throws here.
            this.Refresh();
        }

        /// <summary>
        /// Constructor to create StaticDataProvider
        /// </summary>
        /// <param name="doc">XmlDocument data</param>
        public StaticDataProvider(System.Xml.XmlDocument doc)
        {
            this._xmlData = doc.OuterXml;
            DataMapper mapper = new DataMapper();
            // This constructor maps straight from the given document rather than through Refresh.
            _dataSource = mapper.Map(doc).Cast<DataModel>().ToList();
        }

        /// <summary>
        /// Get a list of all the staticData loaded.
        /// </summary>
        /// <returns>List of StaticDataModel</returns>
        public List<DataModel> SelectAll()
        {
            // Returns the provider's own list, not a copy. After Refresh a new list replaces it,
            // and earlier references keep the old entries.
            return _dataSource;
        }

        /// <summary>
        /// Returns type of StaticDataModel with a matching ID, or the default value if none matches.
        /// </summary>
        /// <param name="id">ID of the static data to find</param>
        /// <returns>StaticDataModel matching the identifier key id</returns>
        public DataModel FindByID(int id)
        {
            // With duplicate IDs the first entry wins. With no match the result is null.
            return _dataSource.Find(o => o.ID == id);
        }

        /// <summary>
        /// Refreshes or re-initializes the list of data to the most recent XML data.
        /// </summary>
        public void Refresh()
        {
            DataMapper mapper = new DataMapper();
            System.Xml.XmlDocument xmlDoc = XMLParser.ToXmlDoc(_xmlData);
            // Cast throws InvalidCastException if the mapper returns an item of another XmlObject
            // type.
            _dataSource = mapper.Map(xmlDoc).Cast<DataModel>().ToList();
        }
    }
}
