/*
 * Supplies the function's name and its description text from resources.
 */
using GartaDex.Resources;

namespace Telrirex.Functions
{
	class NFFunctionInfo : JetFunctionInfo
	{
		public NFFunctionInfo() : base()
		{
			Name = JetFunctionNames.NF;
			Description = StringResources.NFDescription;
		}
	}
}
