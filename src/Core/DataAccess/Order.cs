namespace TrackIt.Core.DataAccess
{
    /// <summary>
    /// A sort order for RetrieveObjects: a property and a direction ("Ascending" or anything else
    /// for descending).
    /// </summary>
    public class Order
    {
        private readonly string _propertyName;
        private readonly string _direction;

        public Order(string propertyName, string direction)
        {
            _propertyName = propertyName;
            _direction = direction;
        }

        public string PropertyName
        {
            get { return _propertyName; }
        }

        public string Direction
        {
            get { return _direction; }
        }
    }
}
