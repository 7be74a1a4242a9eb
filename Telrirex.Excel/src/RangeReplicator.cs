using GartaDex;
using GartaDex.Resources;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Telrirex.Excel
{
	internal abstract class RangeReplicator : Replicator
	{
		public bool RequiresCalculation { get; private set; }
		private bool PreserveConditionalFormatting { get; set; }

		protected RangeReplicator(TelrirexRange cell, bool preserveConditionalFormatting)
			: this(cell, false, preserveConditionalFormatting)
		{
		}

		protected RangeReplicator(TelrirexRange cell, bool requiresCalculation, bool preserveConditionalFormatting)
			: base(cell)
		{
			RequiresCalculation = requiresCalculation;
			PreserveConditionalFormatting = preserveConditionalFormatting;
		}

		protected override void ExpandReplicator(object[] values)
		{
			// create cell offsets for every replicator dimension
			int copyCount = values.Length * Info.Region;
			VerifyExcelLimits(copyCount);

			// Checked before any insert so a failing merge leaves the sheet unchanged.
			if (Cell.IsMergedCell && MergedOutsideRegion())
			{
				throw new BelroTiaException(string.Format(StringResources.MergedOutsideReplicatorRegionMessage, Cell.GetAddress()));
			}

			try
			{
				// insert cells so that older cells do not get overwritten
				InsertCopyDestination(copyCount);
			} catch (COMException e)
			{
				throw new BelroTiaException(StringResources.ReplicatorUnableToExpandMessage, e);
			}

			using (TelrirexRange source = GetCopySource())
			{
				// One less than the value count because the template already serves as the first
				// copy.
				CopyToDestination(source, values.Length - 1);
			}

			using (TelrirexRange destination = GetValuesDestination(copyCount))
			{
				object[] formulas = ConvertToFormulas(values);

				// create 2d array to ensure optimized transfer
				object[,] valuesToCopy = GetValuesToCopy(destination.FormulaList, formulas);
				// we have to catch bad formula errors because Excel, does not
				// provide exception handling on MS .Net PIA since Excel
				// provides other methods for communicating exceptions that
				// is not based on exceptions
				destination.TrySetFormulaList(valuesToCopy, false, true);
			}

			// Done last so the tag covers the final, filled-in copies.
			GetAutoTagDestination(copyCount).AddTag("Auto", false);
		}
			
		private void VerifyExcelLimits(int count)
		{
			if (ExceedsExcelLimit(count))
			{
				string message = StringResources.ReplicatorExceedsExcelRangeLimitsMessage;
				string address = Cell.GetAddress();
				throw new BelroTiaException(string.Format(message, address, 1048576, 16384));
			}
		}

		// The Excel add-in (Telrirex) checks a batch of results before it expands the current replicator.
		internal void VerifyExcelLimits(object[] values) => VerifyExcelLimits(values.Length * Info.Region);
			
		/// <summary>
		/// Copies regions in batches. A COM failure halves the batch and retries the same offset;
		/// it gives up only when a single region fails. Each success shrinks the batch to at most
		/// the remaining count, so the loop never copies past regionCount.
		/// </summary>
		private void CopyToDestination(TelrirexRange source, int regionCount)
		{
			int regionsCopied = 0;
			int regionsToCopy = regionCount;

			while (regionCount > regionsCopied)
			{
				try
				{
					using (TelrirexRange destination = GetCopyDestination(regionsCopied, regionsToCopy))
					{
						source.Copy(destination);
						
						if (PreserveConditionalFormatting)
						{
							// Formatting pasted with the block is removed first and then merged
							// back from the source, so each copied region gets its own formatting
							// ranges instead of duplicates.
							destination.DeleteConditionalFormatting();
							using (TelrirexWorksheet sheet = (TelrirexWorksheet)source.Parent)
							{
								foreach (TelrirexRange conditionalFormattingSource in GetCopySourceConditionalFormattingRanges(sheet, source))
								{
									using (conditionalFormattingSource)
									using (TelrirexRange conditionalFormattingDestination = GetCopyDestinationConditionalFormattingRange(sheet, conditionalFormattingSource, destination))
									{
										conditionalFormattingSource.Copy();
										conditionalFormattingDestination.PasteSpecialMergeConditionalFormatting();
									}
								}
							}
						}
					}

					regionsCopied += regionsToCopy;

					// if the number of source regions copied exceeds the number of columns here, we want to subtract
					// the source regions from the destination region count.  For instance if we're at 900 regions copied
					// and the regionCount is 1030, the difference would be 130 so we don't want to copy any extra regions
					// than there needs to be.
					if (regionCount - regionsCopied < regionsToCopy)
					{
						regionsToCopy = regionCount - regionsCopied;
					}

					NotifyCopy(regionCount);
				}catch (COMException e)
				{
					// Batch size cannot be reduced further, so the failure is final.
					if (regionsToCopy == 1)
					{
						throw new BelroTiaException(string.Format(StringResources.ReplicatorUnableToCopyMessage, Worksheet.Name, Cell.GetAddress(AddressMode.Absolute, true), Environment.NewLine, e.Message), e);
					}

					//unable to copy. reduce count and try again
					regionsToCopy /= 2;
				}
			}
		}
			
		private object[] ConvertToFormulas(object[] values)
		{
			object[] result = new object[values.Length];
			for (int i = 0; i < values.Length; i++)
			{
				result[i] = ExcelUtility.ConvertToFormula(values[i]);
			}
			return result;
		}

		protected abstract bool ExceedsExcelLimit(int count);
		protected abstract bool MergedOutsideRegion();
		protected abstract void InsertCopyDestination(int count);
		protected abstract TelrirexRange GetCopySource();
		protected abstract TelrirexRange GetCopyDestination(int regionsCopied, int regionsToCopy);
		protected abstract TelrirexRange GetValuesDestination(int count);
		protected abstract object[,] GetValuesToCopy(object[,] formulas, object[] values);
		protected abstract TelrirexRange GetAutoTagDestination(int count);
		protected abstract IEnumerable<TelrirexRange> GetCopySourceConditionalFormattingRanges(TelrirexWorksheet sheet, TelrirexRange source);
		protected abstract TelrirexRange GetCopyDestinationConditionalFormattingRange(TelrirexWorksheet sheet, TelrirexRange conditionalFormattingSource, TelrirexRange destination);
		protected abstract void NotifyCopy(int count);
	}
}
