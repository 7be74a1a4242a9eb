/*
 * Plain data holder pairing an integer index with a caption.
 */
using System;

namespace GartaDex
{
    public class NavEnumValueModel
    {
        public int Index { get; set; }
        public string Caption { get; set; }
    }
}
