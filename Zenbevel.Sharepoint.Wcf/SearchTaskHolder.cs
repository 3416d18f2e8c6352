#region Usings

using System.Collections.Generic;
using System;

using Zenbevel.Sharepoint.Client;

#endregion

namespace Zenbevel.Sharepoint.Wcf
{
    /// <summary>
    /// Two independent stores, one per task kind, each guarded by its own lock; no method holds
    /// both locks at once.
    /// </summary>
    class SearchTaskHolder
    {
        /// <summary>
        /// Add task for serch operation
        /// Store task for browsing results using GETXMLPORTION with TaskId parameter
        /// </summary>
        /// <param name="task">task for search operation</param>
        /// <returns>id of task</returns>
        public Guid AddSearchTask(Zenbevel.Sharepoint.Client.SearchTask task)
        {
            // A fresh Guid per call keeps Add from throwing on a duplicate key in practice, since
            // SortedDictionary.Add throws ArgumentException for an existing key.
            Guid taskID = Guid.NewGuid();

            // Each dictionary is locked on itself because SortedDictionary is not thread-safe;
            // every read and write of it goes through this lock.
            lock (SearchTasks)
            {
                SearchTasks.Add(taskID, task);
            };

            return taskID;
        }

        /// <summary>
        /// retreive search task by task id
        /// </summary>
        /// <param name="taskID">task id</param>
        /// <returns>SearchTask object</returns>

        public Zenbevel.Sharepoint.Client.SearchTask GetSearchTask(Guid taskID)
        {
            Zenbevel.Sharepoint.Client.SearchTask result = null;
            lock (SearchTasks)
            {
                // A missing id leaves result null, so callers get null instead of an exception.
                SearchTasks.TryGetValue(taskID, out result);
            }
            return result;
        }

        /// <summary>
        /// Add task for search with stream output
        /// </summary>
        /// <param name="task">Stream task object</param>
        /// <returns>task id</returns>
        public Guid AddStreamSearchTask(Zenbevel.Sharepoint.Client.StreamSearchTask task)
        {
            Guid taskID = Guid.NewGuid();
            
            lock (StreamSearchTasks)
            {
                StreamSearchTasks.Add(taskID, task);
            }
            return taskID;
        }

        /// <summary>
        /// retrieve stream task by task id
        /// </summary>
        /// <param name="taskID">task id</param>
        /// <returns>StreamSearchTask object with task id</returns>
        public Zenbevel.Sharepoint.Client.StreamSearchTask GetStreamSearchTask(Guid taskID)
        {
            Zenbevel.Sharepoint.Client.StreamSearchTask result = null;
            lock (StreamSearchTasks)
            {
                StreamSearchTasks.TryGetValue(taskID, out result);
            }
            return result;
        }

        /// <summary>
        /// Remove task by taskID.
        /// Attempt to remove task from search task list (if not found)
        /// will try to remove object data from Stream task list.
        /// </summary>
        /// <param name="taskID">Task Id</param>
        public void RemoveTask(Guid taskID)
        {
            bool found;
            // The removed task is disposed, which closes its queue so a producer blocked on a full
            // queue ends.
            IDisposable task = GetSearchTask(taskID);
            // Search and stream ids come from separate Guid.NewGuid calls, so an id is looked for
            // in the stream dictionary only when the search dictionary did not hold it. Removing
            // an unknown id is a silent no-op.
            lock (SearchTasks)
            {
                found = SearchTasks.Remove(taskID);
            }
            if (!found)
            {
                task = GetStreamSearchTask(taskID);
                lock (StreamSearchTasks)
                {
                    StreamSearchTasks.Remove(taskID);
                }

            }
            if (task != null)
                task.Dispose();
        }

        // Holds the list of SearchTask objects, indexed by Guid for easy referencing
        SortedDictionary<Guid, Zenbevel.Sharepoint.Client.SearchTask> SearchTasks = new SortedDictionary<Guid, Zenbevel.Sharepoint.Client.SearchTask>();
        /// <summary>
        /// Stream tasks use their own dictionary and lock, so stream lookups do not wait on search
        /// task access.
        /// </summary>
        SortedDictionary<Guid, Zenbevel.Sharepoint.Client.StreamSearchTask> StreamSearchTasks = new SortedDictionary<Guid, Zenbevel.Sharepoint.Client.StreamSearchTask>();

    }


}
