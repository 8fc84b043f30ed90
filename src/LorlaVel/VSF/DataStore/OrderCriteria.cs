/*
 * Names one property and the direction used to sort search results by it.
 */
namespace LorlaVel.VSF.DataStore
{
    /// <summary>
    /// Orders search results by one property.
    /// </summary>
    public class OrderCriteria
    {
        public enum Directions { ascending, descending }

        /// <summary>
        /// The direction defaults to ascending.
        /// </summary>
        public OrderCriteria(string propertyName) : this(propertyName, Directions.ascending)
        {
        }

        public OrderCriteria(string propertyName, Directions direction)
        {
            PropertyName = propertyName;
            Direction = direction;
        }

        public string PropertyName { get; set; }

        public Directions Direction { get; set; }
    }
}
