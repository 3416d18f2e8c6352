/*
 * Enumerable over a list of instances, with Count taken from that list. It holds the given list
 * itself, so a null list fails only when it is enumerated or counted.
 */
using System.Collections;
using System.Collections.Generic;

namespace Zenbevel.MsSql
{
   public class InstanceInfoCollection : IEnumerable
   {
      private List<InstanceInfo> Collection;
      public InstanceInfoCollection(List<InstanceInfo> instances)
      {
         Collection = instances;
      }

      public IEnumerator GetEnumerator()
      {
         return Collection.GetEnumerator();
      }
      public int Count
      {
         get
         {
            return Collection.Count;
         }
      }
   }
}
