/*
 * Chooses whether an array stays as it is or is flattened by row or by column.
 */
namespace Telrirex.Functions
{
	internal enum ArrayFlattenOptions
	{
		None,
		ByRow,
		ByColumn
	}
}
