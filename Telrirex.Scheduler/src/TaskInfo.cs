using System;
using System.IO;
using System.Security.Principal;

using Telrirex.Framework;
using Telrirex.Scheduler.Interop.V1;

namespace Telrirex.Scheduler
{
	/// <summary>
	/// Represents an "At" scheduled task.
	/// </summary>
	public class TaskInfo
	{
		/// <summary>
		/// Defines the domain separator used in a Windows style domain\user syntax
		/// </summary>
		public const char DomainSeparator = '\\';
		/// <summary>
		/// Defines the extension used on task names stored within Windows.
		/// </summary>
		private const string JobExtension = ".job";
		/// <summary>
		/// Backing variable for <see cref="Account"/>
		/// </summary>
		private string myAccount;
		/// <summary>
		/// Backing variable for <see cref="Name"/>
		/// </summary>
		private string myName;
		/// <summary>
		/// Gets or sets who created this task.
		/// </summary>
		/// <value>Who created this task.</value>
		public string Creator { get; set; }
		/// <summary>
		/// Gets or sets the last time this task has been executed.
		/// </summary>
		/// <value>The last run time.</value>
		public DateTime LastRunTime { get; set; }
		/// <summary>
		/// Gets the name of this task.
		/// </summary>
		/// <value>The name.</value>
		public string Name
		{
			get
			{
				// Windows stores task names with a ".job" extension, so it is stripped here; a
				// name such as "Daily.job" reads back as "Daily". Only the last extension is
				// removed, and the check is case-sensitive.
				return myName.EndsWith(JobExtension)
				       	? Path.GetFileNameWithoutExtension(myName)
				       	: myName;
			}
			private set { myName = value; }
		}

		/// <summary>
		/// Gets or sets the next run time.
		/// </summary>
		/// <value>The next run time.</value>
		public DateTime NextRunTime { get; set; }
		/// <summary>
		/// Gets or sets the parameters.
		/// </summary>
		/// <value>The parameters.</value>
		public string Parameters { get; set; }
		/// <summary>
		/// Gets or sets the password under which the task will be executed.
		/// </summary>
		/// <value>The password.</value>
		public string Password { get; set; }
		/// <summary>
		/// Gets or sets the schedule.
		/// </summary>
		/// <value>The schedule.</value>
		public string Schedule { get; set; }
		/// <summary>
		/// Gets or sets the task status.
		/// </summary>
		/// <value>The status.</value>
		public TaskStatus Status { get; set; }
		/// <summary>
		/// Gets or sets the account under which the task will be executed.
		/// </summary>
		/// <value>The account.</value>
		public string Account
		{
			get
			{
				// A null Account is replaced by an empty string on first read, so Username and
				// Domain can always split it.
				return myAccount ?? (myAccount = string.Empty);
			}
			set { myAccount = value; }
		}

		/// <summary>
		/// Gets the username part of the owner. 
		/// </summary>
		/// <value>The username, only the name.</value>
		public string Username
		{
			get
			{
				var portions = Account.Split(DomainSeparator);

				if (portions.Length > 1) return portions[1];

				if (portions.Length == 0) return string.Empty;

				return portions[0];
			}
		}

		/// <summary>
		/// Gets the domain part of the owner
		/// </summary>
		/// <value>The domain, only the domain part of the username</value>
		public string Domain
		{
			get
			{
				// A plain "user" with no separator has no domain part and yields an empty string.
				var portions = Account.Split(DomainSeparator);

				return portions.Length > 1 ? portions[0] : string.Empty;
			}
		}
		/// <summary>
		/// Gets or sets the trigger info.
		/// </summary>
		/// <value>The trigger info.</value>
		internal TaskTriggerInfo TriggerInfo { get; set; }

		public bool Disabled { get; set; }

		/// <summary>
		/// Gets or sets whether the task will run logged off.
		/// </summary>
		public bool RunLoggedOff { get; set; }

		/// <summary>
		/// Gets or sets the last task result code from the <see cref="Task"/>.
		/// </summary>
		public int LastTaskResultCode { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="TaskInfo"/> class.
		/// </summary>
		/// <param name="name">The name</param>
		/// <param name="userName">The user name under which the task is executed.</param>
		/// <exception cref="ArgumentNullException">
		/// 	<para>When <paramref name="name"/> is <see langword="null"/>.</para>
		/// </exception>
		public TaskInfo(string name, string userName = null)
		{
			// The name is stored as given, including any ".job" extension; only the Name getter
			// hides it.
			myName = name ?? throw new ArgumentNullException("name");

			// we allow for people to override this with a user account.
			if (userName != null)
			{
				Account = userName;
			}
			else
			{
				// get the current user name in case no user name is specified.
				using (var identity = WindowsIdentity.GetCurrent())
					Account = identity.Name;
			}
			
			// set creator of the task.
			Creator = Environment.UserName;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="TaskInfo"/> class.
		/// </summary>
		/// <param name="task">The task.</param>
		/// <param name="newTaskName">The name of the new task.</param>
		/// <param name="password">The password of the new task.</param>
		/// <exception cref="ArgumentNullException">
		/// <para>When <paramref name="task"/> is <see langword="null"/>.</para>
		/// <para>When <paramref name="newTaskName"/> is <see langword="null"/>.</para>
		/// <para>When <paramref name="password"/> is <see langword="null"/>.</para>
		/// </exception>
		public TaskInfo(TaskInfo task, string newTaskName, string password)
		{
			if (task == null)
				throw new ArgumentNullException("task");
			if (password == null)
				throw new ArgumentNullException("password");
			if (newTaskName == null)
				throw new ArgumentNullException("newTaskName");
			Name = newTaskName;

			// Set the task parameters to the specific values.
			NextRunTime = task.NextRunTime;
			// The copied command line keeps the source task's parameters but gets its Id replaced
			// with the new task name, so the copy is identified by its own name.
			Parameters = new AutoPilotCommand(task.Parameters)
				{
					Id = newTaskName
				}.ToString();
			Password = task.Password;
			RunLoggedOff = task.RunLoggedOff;
			Schedule = task.Schedule;
			Status = task.Status;
			TriggerInfo = task.TriggerInfo;
			// This overwrites the password copied from the source task, so the copy always uses
			// the supplied password.
			Password = password;

			// get the current user name.
			using (var identity = WindowsIdentity.GetCurrent())
				Account = identity.Name;
			
			// set creator of the task.
			Creator = Environment.UserName;
		}

		public override bool Equals(object obj)
		{
			if (obj == null) return false;
			if (GetType() != obj.GetType()) return false;

			// Tasks are equal when their names match, ignoring the ".job" extension; every other
			// property is ignored.
			var taskInfo = (TaskInfo)obj;
			return Name == taskInfo.Name;
		}

		public override int GetHashCode()
		{
			// Must stay consistent with Equals, which compares only Name.
			return Name.GetHashCode();
		}
	}
}
