using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Telrirex.GpUpdater.Resources;
using GartaDex;
using Dynamics;

namespace Telrirex.GpUpdater
{

    #region Interface
    /// <summary>
    /// The running client calls back into this object by member name through OLE_RunMethod and
    /// OLE_SetProperty, so AddProduct, AddTable, AddField and ProductCount must stay public with
    /// these exact names.
    /// </summary>
    [ComVisible(true), Guid("5751DDE5-D270-4ad9-9BD1-A573A441AA0D")]
    [ClassInterface(ClassInterfaceType.None)]
    public class GpApplication : IGpParamHandler, IDisposable
    {
        #region Properties
        private bool Disposed { get; set; }

        private Dynamics.Application Application { get; set; }

        /// <summary>
        /// These collections are created on first use and never cleared, so each GetTables or
        /// GetFields call adds to the results of earlier calls.
        /// </summary>
        private List<string> myProducts;
        /// <summary>
        /// Gets the list of product IDs in the database
        /// </summary>
        private List<string> Products
        {
            get
            {
                if (myProducts == null)
                    myProducts = new List<string>();
                return myProducts;
            }
        }

        private Dictionary<string, GpResource> myTables;
        /// <summary>
        /// Gets the list of tables in the database
        /// </summary>
        private Dictionary<string, GpResource> Tables
        {
            get
            {
                if (myTables == null)
                    myTables = new Dictionary<string, GpResource>();
                return myTables;
            }
        }

        private Dictionary<string, GpResource> myFields;
        /// <summary>
        /// Gets the list of fields in the database
        /// </summary>
        private Dictionary<string, GpResource> Fields
        {
            get
            {
                if (myFields == null)
                    myFields = new Dictionary<string, GpResource>();
                return myFields;
            }
        }

        /// <summary>
        /// Gets or sets the ProductCount field from an execution of the ExecuteSanscript method
        /// </summary>
        public string ProductCount { get; set; }
        #endregion

        #region Constructors 
        public GpApplication()
        {
            try
            {
                // This attaches to an instance that is already running and throws a COMException
                // when none is, which becomes the connect error below.
                Application = (Dynamics.Application)
                    Marshal.GetActiveObject("Dynamics.Application");
                // This must happen before any ExecuteSanscript call, or the script's OLE_
                // callbacks have no object to reach.
                Application.SetParamHandler(this);
            }
            catch (COMException)
            {
                throw new BelroTiaException(Resources.GpUpdaterResources.CouldNotConnectMessage);
            }
        }
        #endregion

        #region Methods 

        #region Accessible
        /// <summary>
        /// Gets the list of Microsoft Dynamics GP tables
        /// </summary>
        /// <returns>List of GpResource</returns>
        public Dictionary<string, GpResource> GetTables()
        {
            // Load the products, which will set the Products property
            LoadProducts();

            // Loop through each product
            foreach (string product in Products)
            {
                // Loop through each table
                string result; // Unused
                // The script reports each table through AddTable as "physical;friendly;resource",
                // and AddTable splits on ";" in that order. This differs from GetFields only in
                // the resource type argument and the information form.
                Application.ExecuteSanscript("local string resourceName, physicalName, friendlyName, fullName; " +
                                             "local boolean err_val; local long index;" +
                                             "for index = integer(" + GetMinResource(product) + ") " +
                                             "to integer(" + GetMaxResource(product) + ") do " +
                                             "resourceName = Resource_GetResourceName(integer(" + product + "), 1, integer(index)); " +
                                             "physicalName = getPhysicalName(resourceName, integer(" + product + ")) of form XTableInformation; " +
                                             "friendlyName = getDisplayName(resourceName, integer(" + product + ")) of form XTableInformation;" +
                                             "fullName = 'physicalName' + \";\" + 'friendlyName' + \";\" + 'resourceName'; " +
                                             "set err_val to OLE_RunMethod(\"AddTable\", fullName);" +
                                             "end for;",
                                             out result);
            }
            // This returns the shared dictionary itself, not a copy.
            return Tables;
        }

        /// <summary>
        /// Gets the list of Microsoft Dynamics GP fields
        /// </summary>
        /// <returns>List of GpResource</returns>
        public Dictionary<string, GpResource> GetFields()
        {
            // Load the products, which will set the Products property
            LoadProducts();

            // Loop through each product
            foreach (string product in Products)
            {
                // Loop through each field
                string formResult; // Unused
                // Same loop as GetTables, but each field is reported through AddField.
                Application.ExecuteSanscript("local string resourceName, physicalName, friendlyName, fullName; " +
                                             "local boolean err_val; local long index;" +
                                             "for index = integer(" + GetMinResource(product) + ") " +
                                             "to integer(" + GetMaxResource(product) + ") do " +
                                             "resourceName = Resource_GetResourceName(integer(" + product + "), 18, integer(index)); " +
                                             "physicalName = getPhysicalName(resourceName, integer(" + product + ")) of form XFieldInformation; " +
                                             "friendlyName = getDisplayName(resourceName, integer(" + product + ")) of form XFieldInformation;" +
                                             "fullName = 'physicalName' + \";\" + 'friendlyName' + \";\" + 'resourceName'; " +
                                             "set err_val to OLE_RunMethod(\"AddField\", fullName);" +
                                             "end for;",
                                             out formResult);
            }
            return Fields;
        }
        #endregion

        #region Private Methods 

        /// <summary>
        /// Gets the minimum resource ID for the specified product
        /// </summary>
        /// <returns>The minimum resource ID for the specified product</returns>
        private string GetMinResource(string product)
        {
            // Get the product ID
            int productId;
            // A product ID that is not numeric gives the range 0 to 0, so the script loop runs
            // only for index 0.
            if (!int.TryParse(product, out productId))
                return "0";

            // Get the minimum as a string
            return productId == 0 ? "0" : "20001";
        }

        /// <summary>
        /// Gets the maximum resource ID for the specified product
        /// </summary>
        /// <returns>The maximum resource ID for the specified product</returns>
        private string GetMaxResource(string product)
        {
            // Get the product ID
            int productId;
            // Product "0" scans 0 to 20000, and any other numeric product scans 20001 to 32767.
            if (!int.TryParse(product, out productId))
                return "0";

            // Get the maximum as a string
            return productId == 0 ? "20000" : "32767";
        }

        /// <summary>
        /// Gets the product count using the ProductCount field from the ExecuteSanscript method
        /// </summary>
        /// <returns>The product count</returns>
        private int GetProductCount()
        {
            // Execute the sanscript
            string result; // Unused
            // The script sends the count back as text through the ProductCount property, so the
            // value is read only after this call.
            Application.ExecuteSanscript("local integer productCount; local boolean err_val;" +
                                         "productCount = Launch_CountProds(); " +
                                         "set err_val to OLE_SetProperty(\"ProductCount\", str(productCount));",
                                         out result);

            // Parse the value
            int productCount;
            // TryParse leaves 0 when ProductCount is null or not numeric. ProductCount is not
            // reset first, so a value left from an earlier call is still read if the script does
            // not set it.
            int.TryParse(ProductCount, out productCount);
            return productCount;
        }

        /// <summary>
        /// Gets the product count, and then tells the Sanscript to populate them as Products
        /// </summary>
        private void LoadProducts()
        {
            // Get the product count
            int productCount = GetProductCount();

            // For each product, get the product ID (need to use the index because the Sanscript returns
            // the index into the OLE Automation Dictionary, not the ID), and then call the AddProduct method
            // This process sets the Products property
            string result; // Unused
            // The count is pasted into the script text as the loop's upper bound.
            Application.ExecuteSanscript("local integer i, count, prodId; local boolean err_val;" +
                                         "for i = 1 to " + productCount + " do " +
                                         "prodId = Launch_GetProdID(i);" +
                                         "set err_val to OLE_RunMethod(\"AddProduct\",str(prodId)); end for;",
                                         out result);
        }

        /// <summary>
        /// Repeated LoadProducts calls send the same IDs again, and the check keeps each product
        /// only once.
        /// </summary>
        public void AddProduct(string product)
        {
            if (!Products.Contains(product))
                Products.Add(product);
        }

        public void AddTable(string tableName)
        {
            // This expects at least three ";"-separated parts, or the indexing below throws
            // IndexOutOfRangeException. Entries are keyed by physical name, so when the same name
            // comes from several products, the first one is kept.
            string[] tableInfo = tableName.Split(';');
            if (!Tables.ContainsKey(tableInfo[0]))
            {
                GpResource gpResource = new GpResource()
                {
                    PhysicalName = tableInfo[0],
                    FriendlyName = tableInfo[1],
                    TechnicalName = tableInfo[2]
                };
                Tables.Add(gpResource.PhysicalName, gpResource);
            }
        }

        public void AddField(string fieldName)
        {
            // Same format and first-one-kept rule as AddTable.
            string[] tableInfo = fieldName.Split(';');
            if (!Fields.ContainsKey(tableInfo[0]))
            {
                GpResource gpResource = new GpResource()
                {
                    PhysicalName = tableInfo[0],
                    FriendlyName = tableInfo[1],
                    TechnicalName = tableInfo[2]
                };
                Fields.Add(gpResource.PhysicalName, gpResource);
            }
        }
        #endregion

        #endregion

        #region IDisposable Members 
        /// <summary>
        /// Finalizes the object
        /// </summary>
        ~GpApplication()
        {
            // Destruct - Passes in that this is being disposed
            // from the finalizer.
            Dispose(false);
        }

        /// <summary>
        /// Disposes of the object
        /// </summary>
        public void Dispose()
        {
            // Dispose - Passes in that this isn't being disposed
            // from the finalizer.
            Dispose(true);

            // Don't do anything in the finalizer because this
            // is getting disposed already
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes of the object
        /// </summary>
        /// <param name="disposing">Whether this is being disposed from the finalizer or not</param>
        protected void Dispose(bool disposing)
        {
            // Only if this hasn't already been disposed
            if (!Disposed)
            {
                // Release the application
                if (Application != null)
                    Marshal.FinalReleaseComObject(Application);

                // Set the application to null
                Application = null;

                // Set that this is disposed
                Disposed = true;
            }
        }
        #endregion
    }
    #endregion

    #region Structure 
    /// <summary>
    /// GpResource is a struct, so a value read from the dictionaries is a copy, and changing its
    /// properties does not change the stored entry.
    /// </summary>
    public struct GpResource
    {
        public string PhysicalName { get; set; }
        public string TechnicalName { get; set; }
        public string FriendlyName { get; set; }

    }
    #endregion
}
