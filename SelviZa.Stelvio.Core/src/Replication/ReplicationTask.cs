/*
 * Defines a replication job: source and target ids, the queries to run, follow-up commands, a
 * schedule and a mode. A new task gets a fresh id, Rebuild mode, an empty command list and a
 * default schedule. Validate checks that a task is complete before it is used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace SelviZa.Stelvio.Core.Replication
{
    [DataContract(Namespace = "stelvio")]
    public class ReplicationTask
    {
        public ReplicationTask()
        {
            Id = NewId();
            Mode = ReplicateMode.Rebuild;
            PostCommands = new List<CommandScript>();
        }

        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public ReplicateMode Mode { get; set; }

        [DataMember]
        public string PostCommand { get; set; }

        [DataMember]
        public List<CommandScript> PostCommands { get; set; }

        [DataMember]
        public IList<Query> Queries { get; } = new List<Query>();

        [DataMember]
        public Schedule Schedule { get; set; } = new Schedule();

        [DataMember]
        public string SourceId { get; set; }

        [DataMember]
        public string TargetId { get; set; }

        [DataMember]
        public string Title { get; set; }

        [DataMember]
        public bool ReadOnly { get; set; }

        public static string NewId()
        {
            // The "N" format gives 32 hex digits with no hyphens or braces.
            return Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// Checks run in order and stop at the first failure: null task, blank id, blank source id,
        /// blank target id, no queries, then any null query. For example, a task whose Id holds
        /// only whitespace fails on the second check.
        /// </summary>
        public static void Validate(ReplicationTask task)
        {
            if (task == null)
            {
                throw new ArgumentNullException("task");
            }

            if (string.IsNullOrWhiteSpace(task.Id))
            {
                throw new ArgumentException("Task id must be set.");
            }

            if (string.IsNullOrWhiteSpace(task.SourceId))
            {
                throw new ArgumentException("Task's source id must be set.");
            }

            if (string.IsNullOrWhiteSpace(task.TargetId))
            {
                throw new ArgumentException("Task's target id must be set.");
            }

            if (task.Queries.Count == 0)
            {
                throw new ArgumentException("Task must have at least 1 query.");
            }

            if (task.Queries.Any(item => item == null))
            {
                throw new ArgumentException("Task cannot contain null queries.");
            }
        }
    }
}
