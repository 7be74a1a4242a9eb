/*
 * Wraps one Excel workbook name, reading its name, target range and address mode on demand and
 * writing a new target through TrySetRange. The name and the address mode are each read from Excel
 * once and cached, so later changes to that name in Excel are not seen here. Failures while
 * setting the target or releasing the COM object are logged, not thrown.
 */
using Telrirex.Excel.Shared.Interfaces;
using GartaDex;
using System;

namespace Telrirex.Excel
{
    internal class JetNamedRange : IJetNamedRange
    {
        #region Fields

        private AddressMode? myAddressMode = null;

        private string myName;

        #endregion Fields

        #region Properties

        public string Name
        {
            // The first read goes through ExcelThreadUtility.InvokeIfRequired and fills myName,
            // and later reads return the cached value.
            get => myName ?? (myName = ExcelThreadUtility.InvokeIfRequired(() => ExcelName.Name));
        }

        public IJetRange Range
        {
            get
            {
                JetRange result = null;

                try
                {
                    // Stays null when the name has no range target or when reading it throws a
                    // COMException.
                    var range = ExcelName.RefersToRange;
                    if (range != null)
                        result = new JetRange(range);
                }
                catch (System.Runtime.InteropServices.COMException) { } //For named ranges which point to other workbooks, trying to get the RefersToRange throws an exception.

                return result;
            }
        }

        public AddressMode AddressMode
        {
            get
            {
                if (!myAddressMode.HasValue)
                {
                    // RefersTo is a formula such as =Sheet1!$A$1, so the leading = is removed and
                    // ExcelReference.ParseString gets Sheet1!$A$1. Only the parsed address mode is
                    // kept.
                    string address = ExcelName.RefersTo;

                    if (address.StartsWith("="))
                    {
                        address = address.Substring(1);
                    }

                    ExcelReference.ParseString(address, out string workbookName, out Location location, out var addressMode);

                    myAddressMode = addressMode;
                }

                return myAddressMode.Value;
            }
        }

        private Microsoft.Office.Interop.Excel.Name ExcelName { get; set; }

        private bool Disposed { get; set; } = false;

        #endregion Properties

        #region Constructors

        public JetNamedRange(Microsoft.Office.Interop.Excel.Name excelName)
        {
            this.ExcelName = excelName;
        }

        #endregion Constructors

        #region Methods

        public bool TrySetRange(string address)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(address))
                {
                    // This throw is caught below, so a blank address is logged and yields false
                    // rather than escaping.
                    throw new ArgumentNullException(nameof(address));
                }

                if (!address.StartsWith("="))
                {
                    // The target is stored as a formula, so Sheet1!A1 becomes =Sheet1!A1, and an
                    // address that already starts with = is kept as is.
                    address = $"={address}";
                }

                ExcelName.RefersTo = address;

                return true;
            }
            catch (Exception ex)
            {
                JetLogger.Instance.Log(ex);
            }

            return false;
        }

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
                return false;

            var other = (JetNamedRange)obj;
            // Two wrappers match when they share runtime type and name and their Range values are
            // equal by object.Equals, which also counts two null ranges as equal.
            return Name.Equals(other.Name) && object.Equals(Range, other.Range);
        }

        public override int GetHashCode()
        {
            // Hashes the same two parts Equals compares, using 0 for a null range.
            return 0 ^ Name.GetHashCode() ^ (Range?.GetHashCode() ?? 0);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!this.Disposed)
            {
                try
                {
                    Marshal.ReleaseComObject(ExcelName);
                }
                catch (Exception ex)
                {
                    JetLogger.Instance.Log(ex);
                }

                ExcelName = null;
                Disposed = true;
            }
        }

        ~JetNamedRange()
        {
            this.Dispose(false);
        }

        #endregion Methods
    }
}
