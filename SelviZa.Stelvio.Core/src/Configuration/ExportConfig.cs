namespace SelviZa.Stelvio.Core.Configuration
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;
    using Extensions;
    using Replication;

    /// <summary>
    /// Export config to json.
    /// </summary>
    [DataContract(Namespace = "stelvio")]
    public class ExportConfig
    {
        /// <summary>
        /// Gets or sets the config.
        /// </summary>
        /// <value>
        /// The config.
        /// </value>
        [DataMember]
        public Config Config { get; set; } = new Config();

        /// <summary>
        /// Gets or sets a value indicating whether this instance is shared.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is shared; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool IsShared { get; set; }

        /// <summary>
        /// Gets or sets the tasks.
        /// </summary>
        /// <value>
        /// The tasks.
        /// </value>
        [DataMember]
        public List<ReplicationTask> Tasks { get; set; } = new List<ReplicationTask>();

        /// <summary>
        /// Prepares for export.
        /// </summary>
        /// <param name="config">The config.</param>
        public static void PrepareForExport(Config config)
        {
            // A null config is ignored rather than rejected, so callers may export an empty
            // instance.
            if (config == null)
            {
                return;
            }

            // Sources come before targets; both are handled through SettingsBase so each Export
            // override runs.
            foreach (var settings in config.Sources.Concat<SettingsBase>(config.Targets))
            {
                settings.Export();
            }
        }

        /// <summary>
        /// Generates the new ids.
        /// </summary>
        public void GenerateNewIds()
        {
            // Sources and targets get new ids first, so the old-to-new map is complete before any
            // task is rewritten.
            // Hold the mappings from old source/target id's to their new id's. Keys = old id, Values = new id.
            var src2NewIds = new Dictionary<string, string>();

            // Generate ids for sources and store mapping
            foreach (var settings in Config.Sources.Concat<SettingsBase>(Config.Targets))
            {
                var newId = SettingsBase.NewId();
                // Keyed by the old id; if two settings share an id, the later one wins and tasks
                // follow it.
                src2NewIds[settings.Id] = newId;
                settings.Id = newId;
            }

            // Generate ids for tasks and update their source/target id's
            foreach (var task in Tasks)
            {
                var newTaskId = ReplicationTask.NewId();
                task.Id = newTaskId;

                // A task whose source id is not in the map keeps its old reference unchanged.
                if (src2NewIds.TryGetValue(task.SourceId, out var newSrcId))
                {
                    task.SourceId = newSrcId;
                }

                if (src2NewIds.TryGetValue(task.TargetId, out var newTargetId))
                {
                    task.TargetId = newTargetId;
                }
            }
        }

        /// <summary>
        /// Populates the missing fields.
        /// </summary>
        public void PopulateMissingFields()
        {
            // Sources and targets are filled separately; Config.Sources and Config.Targets must
            // not be null.
            foreach (var source in Config.Sources)
            {
                source.PopulateMissingFields();
            }

            foreach (var target in Config.Targets)
            {
                target.PopulateMissingFields();
            }
        }

        /// <summary>
        /// Prepares this instance for export.
        /// </summary>
        public void PrepareForExport()
        {
            PrepareForExport(Config);
        }
    }
}
