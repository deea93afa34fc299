namespace Core
{
    /// <summary>
    /// Reads a supplier's xml into its model
    /// </summary>
    public class SerializeDeserialize<T>
    {
        /// <summary>
        /// To read the model from its xml
        /// </summary>
        public T DeserializeData(string xml)
        {
            return Common.Deserialize<T>(xml);
        }
    }
}
