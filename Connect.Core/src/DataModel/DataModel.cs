using System.Collections.Generic;

namespace Connect.Core.DataModel
{
    /// <summary>
    /// A named block of variables laid over a tag's memory.
    /// </summary>
    public interface IDataModel
    {
        string Name { get; }
        List<DataModelVariable> Variables { get; }
    }

    public class DataModel : IDataModel
    {
        public DataModel()
        {
            Variables = new List<DataModelVariable>();
        }

        public string Name { get; set; }
        public List<DataModelVariable> Variables { get; set; }
        public int Size { get; set; }
    }

    public class DataModelVariable
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// The project's data models, as the project file holds them.
    /// </summary>
    public class DataModelService
    {
        public DataModelService()
        {
            DataModels = new List<DataModel>();
        }

        public List<DataModel> DataModels { get; set; }
    }
}
