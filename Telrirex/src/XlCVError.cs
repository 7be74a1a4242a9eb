/*
 * Excel cell error values, numbered like Excel's own constants; for example, xlErrDiv0 (#DIV/0!)
 * is 2007.
 */
namespace Telrirex
{
    enum XlCVError
    {
        xlErrNull = 2000,
        xlErrDiv0 = 2007,
        xlErrValue = 2015,
        xlErrRef = 2023,
        xlErrName = 2029,
        xlErrNum = 2036,
        xlErrNA = 2042,
    }
}
