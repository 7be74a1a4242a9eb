using Telrirex.Excel;

namespace Telrirex.Framework
{
  partial class ExcelContext
  {
    /// <summary>
    /// The wrapped host application the context was initialised with; null when the context was
    /// built from function literals and an evaluator only.
    /// </summary>
    public ExcelApplication Application { get; private set; }

    /// <summary>
    /// The COM sink that forwards the host's application events; disposed with the context.
    /// </summary>
    private ExcelApplicationEvents ExcelApplicationEvents { get; set; }
  }
}
