using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Lorrevia.Game.Tasks
{
    /// <summary>
    /// Runs posted work in order, on the main thread, at the next Update: each task, then its
    /// callback with the task's exception (null when it succeeded).
    /// </summary>
    public class TaskManager
    {
        private class PendingTask
        {
            public string Name;
            public Action Work;
            public Action<Exception> Done;
        }

        private static readonly TaskManager instance = new TaskManager();

        private readonly Queue<PendingTask> tasks = new Queue<PendingTask>();

        public static TaskManager Instance
        {
            get { return instance; }
        }

        public int PendingTaskCount
        {
            get { return tasks.Count; }
        }

        public void Post(string name, Action work, Action<Exception> done)
        {
            tasks.Enqueue(new PendingTask { Name = name, Work = work, Done = done });
        }

        /// <summary>
        /// Tasks posted by a callback wait for the next Update.
        /// </summary>
        public void Update()
        {
            for (int count = tasks.Count; count > 0; count--)
            {
                PendingTask task = tasks.Dequeue();
                Exception error = null;
                try
                {
                    task.Work();
                }
                catch (Exception e)
                {
                    error = e;
                }

                if (task.Done != null)
                {
                    task.Done(error);
                }
                else if (error != null)
                {
                    Debug.LogException(error);
                }
            }
        }

        /// <summary>
        /// Runs tasks until none is left, calling update between rounds.
        /// </summary>
        public void EndAllTasks(Action update)
        {
            while (tasks.Count > 0)
            {
                Update();
                if (update != null)
                {
                    update();
                }
            }
        }

        public string DebugPendingTasks()
        {
            StringBuilder sb = new StringBuilder();
            foreach (PendingTask task in tasks)
            {
                sb.Append(task.Name).Append(' ');
            }
            return sb.ToString();
        }
    }
}
