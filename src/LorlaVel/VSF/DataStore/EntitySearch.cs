/*
 * Collects the conditions and sort keys that a data source's search methods read from the live
 * lists. Both lists keep the order in which items were added, so a condition's Logical and
 * parentheses apply relative to the one before it.
 */
using System.Collections.Generic;
using LorlaVel.VSF.Entities;

namespace LorlaVel.VSF.DataStore
{
    /// <summary>
    /// The criteria, ordering and row limit (TopRowCount, 0 for all) of a search through a mapper.
    /// </summary>
    public class EntitySearch<T> where T : EntityBase, new()
    {
        private readonly List<SearchCriteria> _searchCriteria = new List<SearchCriteria>();
        private readonly List<OrderCriteria> _orderCriteria = new List<OrderCriteria>();

        public EntitySearch(EntityMapper<T> mapper)
        {
        }

        public int TopRowCount { get; set; }

        public List<SearchCriteria> SearchCriteriaList
        {
            get { return _searchCriteria; }
        }

        public List<OrderCriteria> OrderCriteriaList
        {
            get { return _orderCriteria; }
        }

        public void AddSearchCriteria(SearchCriteria criteria)
        {
            _searchCriteria.Add(criteria);
        }

        /// <summary>
        /// Without a direction, the sort is ascending.
        /// </summary>
        public void AddOrderCriteria(string propertyName)
        {
            AddOrderCriteria(new OrderCriteria(propertyName));
        }

        public void AddOrderCriteria(string propertyName, OrderCriteria.Directions direction)
        {
            AddOrderCriteria(new OrderCriteria(propertyName, direction));
        }

        public void AddOrderCriteria(OrderCriteria criteria)
        {
            _orderCriteria.Add(criteria);
        }
    }
}
