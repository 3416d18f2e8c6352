/*
 * Carries a database name as a serializable contract, plus a plain enumerable over a list of such
 * names. The collection keeps the list it is given rather than a copy, so later changes to that
 * list show up when it is enumerated.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Zenbevel.MsSql
{
   [DataContract]
   public class DatabaseInfo
   {
      [DataMember]
      public string Name
      {
         get;
         set;
      }
   }

   public class DatabaseInfoCollection : System.Collections.IEnumerable
   {
      List<DatabaseInfo> Collection;
      public DatabaseInfoCollection(List<DatabaseInfo> databases)
      {
         Collection = databases;
      }

      public System.Collections.IEnumerator GetEnumerator()
      {
         return Collection.GetEnumerator();
      }
   }
}
