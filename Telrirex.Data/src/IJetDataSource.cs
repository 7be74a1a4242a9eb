using System;
using System.Data;
using System.ServiceModel;
using Telrirex.Data.Shared;
using Telrirex.Services.Shared;

namespace Telrirex.Data
{
    /// <summary>
    /// Defines the methods and properties of an Jet Data Source
    /// </summary>
    [ServiceKnownType(typeof(QueryInfo))]
    [ServiceKnownType(typeof(Object[]))]
    [ServiceKnownType(typeof(Object[][]))]
    [ServiceContract]
    internal interface IJetDataSource : IDisposable
	{
		/// <summary>
		/// Data source information
		/// </summary>
		DataSourceInfo Info
        {
            // WCF ignores OperationContract on a property itself, so the attribute sits on the
            // getter; each property getter becomes a separate service operation.
            [OperationContract]
            [FaultContract(typeof(JetUnexpectedFault))]
            get;
        }
        
		/// <summary>
		/// Data source schema
		/// </summary>
		DataSourceSchema Schema
        {
            // The schema is fetched through its own operation, so every read of this property is a
            // round trip when the data source is remote.
            [OperationContract]
            [FaultContract(typeof(JetUnexpectedFault))]
            get;
        }

		/// <summary>
		/// Data source state. Queries cannot be executed if the data source
		/// is closed.
		/// </summary>
		DataSourceState State
        {
            // Callers should check this before ExecuteQuery, since queries cannot run while the
            // state is Closed.
            [OperationContract]
            [FaultContract(typeof(JetUnexpectedFault))]
            get;
        }

        /// <summary>
        /// A method that calculates special "CALCFIELD" field values. The method must
        /// have the signature: "object CalcField(string calcField, RecordKey record)". "callField"
        /// will be the value of the CALCFIELD evaluated by the SQL, record will be a partial record
        /// struct containing details about the specific record. CalcField then returns a value to be
        /// used by the Jet Report Engine in place of the CALCFIELD value. For instance, on the Nav
        /// Data Source, CALCFIELD is sent as the entire OptionString of a field that maps to the "Option" 
        /// DataClass.  The CalcFieldDelegate takes and parses that string value and returns the value
        /// of the specific option.
        /// </summary>
        CalcFieldDelegate CalcFieldDelegate
        {
            // Getter and setter are each exposed as separate operations, so the delegate can be
            // replaced from the client side.
            [OperationContract]
            [FaultContract(typeof(JetUnexpectedFault))]
            get;
            // Setting this replaces how every CALCFIELD value is turned into the value the report
            // engine sees.
            [OperationContract]
            [FaultContract(typeof(JetUnexpectedFault))]
            set;
        }

        /// <summary>
        /// Returns the current company selected for the data source, if any.
        /// </summary>
        /// <remarks>
        /// The current company can be changed via the OpenCompany method
        /// </remarks>
        string CurrentCompany
        {
            // Changes only through OpenCompany, either overload; there is no setter on the
            // contract.
            [OperationContract]
            [FaultContract(typeof(JetUnexpectedFault))]
            get;
        }

        /// <summary>
        /// Returns whether or not this instance of the Data Source has been Disposed
        /// </summary>
        bool Disposed
        {
            // Lets a caller check for a disposed instance before making further calls on it.
            [OperationContract]
            [FaultContract(typeof(JetUnexpectedFault))]
            get;
        }
        
        /// <summary>
		/// Raised when progress is reported during querying via the IReportProgressCallback interface.
		/// </summary>
        event System.EventHandler<QueryProgressReportedEventArgs> QueryProgressReported;

        /// <summary>
        /// Executes the specified query and returns the results.
        /// </summary>
        /// <param name="query">The query to execute.</param>
        /// <returns>The query results.</returns>
        /// <exception cref="QueryCanceledException">If the query is canceled a OperationCanceledException is thrown</exception>
		/// <exception cref="DataException">Any other error encountered when executing the query</exception>
        [OperationContract]
        [FaultContract(typeof(JetUnexpectedFault))]
        object ExecuteQuery(IQuery query);
        
        /// <summary>
        /// Executes a number of queries and returns the results.
        /// </summary>
        /// <param name="queries">The queries to execute.</param>
        /// <exception cref="QueryCanceledException">If the query is canceled a OperationCanceledException is thrown</exception>
		/// <exception cref="DataException">Any other error encountered when executing the query</exception>
        [OperationContract]
        [FaultContract(typeof(JetUnexpectedFault))]
        object[] ExecuteQueries(IQuery[] queries);
        
        /// <summary>
        /// Gets a list of available companies.
        /// </summary>
        /// <returns>A string array containing company names.</returns>
        [OperationContract(Name = "GetAllCompanies")]
        [FaultContract(typeof(JetUnexpectedFault))]
        string[] GetCompanies();
        
        /// <summary>
        /// Gets a list of available companies matching the specified company filter.
        /// </summary>
        /// <param name="companyFilter">For Local Data Source, provide a NativeFilter filter. For SQL Server, provide only a standard filter.</param>
        /// <returns>A string array containing company names.</returns>
        [OperationContract]
        [FaultContract(typeof(JetUnexpectedFault))]
        string[] GetCompanies(string companyFilter);
        
        /// <summary>
        /// Opens the data source for querying using the default company.
        /// </summary>
        /// <exception cref="DataException">If the data source cannot be opened.</exception>
        [OperationContract]
        [FaultContract(typeof(JetUnexpectedFault))]
        void Open();
        
        /// <summary>
        /// Closes the data source against future querying.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(JetUnexpectedFault))]
       void Close();
       
        /// <summary>
        /// Sets the current company to be the default company.
        /// </summary>
        /// <exception cref="DataException">If the default company cannot be opened.</exception>
        [OperationContract(Name = "OpenDefaultCompany")]
        [FaultContract(typeof(JetUnexpectedFault))]
        void OpenCompany();
        
        /// <summary>
        /// Sets the current company to be the specified company.
        /// </summary>
        /// <param name="company">The name of the company to set to the current company.</param>
        /// <exception cref="DataException">If the current company cannot be set.</exception>
        [OperationContract]
        [FaultContract(typeof(JetUnexpectedFault))]
       void OpenCompany(string company);
       
        /// <summary>
        /// Signals an already executing query to cancel itself as soon as it is able.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(JetUnexpectedFault))]
       void CancelQuery();
       
        /// <summary>
        /// Signals the Prefetch Query to run
        /// </summary>
        /// <param name="query">The query to be pre-executed after filter source.</param>
        /// <param name="company">The company the query belongs to</param>
        [OperationContract]
        [FaultContract(typeof(JetUnexpectedFault))]
       void PrefetchQuery(IQuery query, string company);

        /// <summary>
        /// Opens the associated legacy Local Data Source
        /// </summary>
        /// <exception cref="DataException">If the data source cannot be opened.</exception>
        [OperationContract]
        [FaultContract(typeof(JetUnexpectedFault))]
        void OpenLocalDataSource();

        /// <summary>
        /// Closes the associated legacy Local Data Source
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(JetUnexpectedFault))]
        void CloseLocalDataSource();

        /// <summary>
        /// Clears the current cache of query filters
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(JetUnexpectedFault))]
        void ClearQueryFilterCache();
	}
}
