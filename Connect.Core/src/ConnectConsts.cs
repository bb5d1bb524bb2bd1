namespace Connect.Core
{
    /// <summary>
    /// The project file's node names and templates, shared by the Builder, which writes the file,
    /// and the runtime, which reads it. The node paths are absolute XPath steps, concatenated.
    /// </summary>
    public static class ConnectConsts
    {
        public const string RootNode = "/Connect";
        public const string DeviceServiceNode = "/DeviceService";
        public const string DevicesNode = "/Devices";
        public const string DataModelServiceNode = "/DataModelService";
        public const string ProjectTemplate = "<Connect><DeviceService><Devices /></DeviceService></Connect>";
        public const string TypeNodeName = "Type";
        public const string TypeNodeTemplate = "<Type>{0}</Type>";
        public const string DeviceNodeName = "Device";
        public const string TransportNodeName = "Transport";
        public const string NameAttribute = "name";
    }
}
