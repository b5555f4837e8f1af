/*
 * An observable list of database entities that can list their ids and remove every occurrence of
 * one exact instance, with a change notification raised for each removal.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using MoreLinq;

namespace CS.BusinessLayer.Model
{
    public class EntitiesCollection<T> : ObservableCollection<T> where T : DatabaseEntity
    {
        public EntitiesCollection()
        {
        }

        public EntitiesCollection(EntitiesCollection<T> other)
            : base(other)
        {
        }

        public EntitiesCollection(List<T> list)
            : base(list)
        {
        }

        public EntitiesCollection(IEnumerable<T> collection)
            : base(collection)
        {
        }

        [IgnoreDataMember]
        [XmlIgnore]
        public IList<long> Ids
        {
            get
            {
                List<long> ids = new List<long>();
                
                // Ids come in collection order and duplicates are kept; a new list is built on
                // each get, so editing it leaves the collection unchanged.
                this.ForEach(x => ids.Add(x.Id));

                return ids;
            }
        }

        /// <summary>
        /// Based on reference equality and not Equals
        /// </summary>
        public void RemoveAllByRef(T entity)
        {
            List<int> indexesToRemove = new List<int>();
            int currentIndex = 0;
            this.ForEach(x =>
                {
                    if (x == entity)
                    {
                        // Inserting at the front keeps indexes in descending order, so removing a
                        // later item never shifts an earlier one; for example, matches at 1 and 3
                        // are removed as 3, then 1.
                        indexesToRemove.Insert(0, currentIndex);
                    }

                    currentIndex++;
                });

            indexesToRemove.ForEach(x => this.RemoveAt(x));
        }
    }
}
