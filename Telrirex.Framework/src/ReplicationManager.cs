using Telrirex.Excel;
using Telrirex.Excel.Shared;
using Telrirex.Excel.Shared.Replication;

namespace Telrirex.Framework
{
	/// <summary>
	/// A class to manage the data replication on a data row.
	/// </summary>
	internal abstract class ReplicationManager
	{
		#region Protected Properties

		/// <summary>
		/// Worksheet the replication is occurring on.
		/// </summary>
		protected JetWorksheet Worksheet
		{
			get;
		}

		/// <summary>
		/// The first row in the worksheet in which jet is used.
		/// </summary>
		protected int FirstRow
		{
			get;
		}

		/// <summary>
		/// The first column in the worksheet in which jet is used.
		/// </summary>
		protected int FirstColumn
		{
			get;
		}

		/// <summary>
		/// The last row in the worksheet in which jet is used.
		/// </summary>
		protected int LastRow
		{
			get;
		}

		/// <summary>
		/// The last column in the worksheet in which jet is used.
		/// </summary>
		protected int LastColumn
		{
			get;
		}

		#endregion Protected Properties

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the Replication Manager class.
		/// </summary>
		/// <param name="sheet">Current worksheet.</param>
		protected ReplicationManager(JetWorksheet sheet)
		{
			this.Worksheet = sheet;

			// The used range is read once here; later edits to the sheet do not change these
			// bounds.
			using (var usedRange = sheet.UsedRange)
			{
				this.FirstRow = usedRange.Row;
				this.FirstColumn = usedRange.Column;
				this.LastRow = usedRange.LastRow;
				this.LastColumn = usedRange.LastColumn;
			}

			// Called from the constructor after the bounds are set, so derived overrides run
			// before their own constructor bodies and may only rely on the base properties.
			this.PopulateReplicators();
		}
		#endregion Constructors

		#region Public methods

		/// <summary>
		/// Switches to the next replication cycle, if any.
		/// </summary>
		/// <returns>True if the cycle moved to the next cycle.</returns>
		public abstract bool MoveNext();

		/// <summary>
		/// Expands all cycles at the current position.
		/// </summary>
		/// <param name="values">The values.</param>
		public abstract void ExpandCurrent(object[] values);
		
		#endregion Public methods

		#region Protected methods

		/// <summary>
		/// Populates the replicators.
		/// </summary>
		protected abstract void PopulateReplicators();

		/// <summary>
		/// Validates the region nesting depth.
		/// </summary>
		/// <param name="parent">The parent replicator.</param>
		/// <param name="child">The child replicator.</param>
		protected abstract void ValidateRegion(RangeReplicator parent, RangeReplicator child);
		
		#endregion Protected methods
	}
}
