/*
 * Holds TaskInfo objects in a list created on first use. Add accepts duplicates, Contains matches
 * tasks by Name through TaskInfo.Equals, and enumeration follows insertion order.
 */
using System.Collections;
using System.Collections.Generic;

namespace Telrirex.Scheduler
{
	internal class TaskInfoCollection : IEnumerable<TaskInfo>
	{
		private List<TaskInfo> myTasks;
		public int Count { get { return Tasks.Count; } }
		/// <summary>
		/// Count and every other member go through this property, so an unused collection reports
		/// zero instead of failing.
		/// </summary>
		private List<TaskInfo> Tasks { get { return myTasks ?? (myTasks = new List<TaskInfo>()); } }

		public void Add(TaskInfo task)
		{
			Tasks.Add(task);
		}

		public bool Contains(TaskInfo task)
		{
			return Tasks.Contains(task);
		}

		public IEnumerator<TaskInfo> GetEnumerator()
		{
			return Tasks.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
