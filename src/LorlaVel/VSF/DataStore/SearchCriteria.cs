namespace LorlaVel.VSF.DataStore
{
    /// <summary>
    /// One condition of a search: a property compared with a value (or a function), joined to the
    /// previous condition by Logical, with parentheses opened before and closed after it.
    /// </summary>
    public class SearchCriteria
    {
        public enum ComparisonOperators { equal, notEqual, greaterThan, greaterThanEqual, lessThan, lessThanEqual, like, inList, isNull, isNotNull }

        public enum Functions { none, getDate, getUtcDate }

        /// <summary>
        /// The logical operators; each name is its SQL keyword.
        /// </summary>
        public enum LogicalOperators { AND, OR }

        public SearchCriteria(string propertyName, ComparisonOperators comparison, object value)
        {
            PropertyName = propertyName;
            Comparison = comparison;
            Value = value;
        }

        public string PropertyName { get; set; }

        public ComparisonOperators Comparison { get; set; }

        public object Value { get; set; }

        public LogicalOperators Logical { get; set; }

        public int OpenParens { get; set; }

        public int CloseParens { get; set; }

        public Functions Function { get; set; }
    }
}
