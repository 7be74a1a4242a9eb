/*
 * Declares COM views of the ADO connection and error interfaces that expose only the connection
 * string, the provider name and the error description to managed code. Each interface is marked
 * ComImport with a fixed interface GUID and TypeIdentifier. These attributes mark it for type
 * equivalence by GUID, so it can stand for the library's own interface without a reference to an
 * interop assembly. The declarations only describe how to call a COM object obtained elsewhere and
 * how its strings cross the boundary as BSTRs.
 */
namespace ADODB {
    /// <summary>
    /// Holds virtual method info from the ADO library.
    /// </summary>
    [global::System.Runtime.InteropServices.ComImportAttribute()]
    [global::System.Runtime.InteropServices.GuidAttribute("00000515-0000-0010-8000-00AA006D2EA4")]
    [global::System.Runtime.InteropServices.TypeIdentifierAttribute()]
    [global::System.Runtime.InteropServices.DefaultMemberAttribute("ConnectionString")]
    public interface Connection15 : _ADO {
        
        /// <summary>
        /// Dispatch ID 0 is the COM default-member ID and matches the DefaultMember attribute, so a
        /// late-bound caller reading the object's value gets this string.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(0)]
        string ConnectionString {
            // The getter's BSTR result is marshalled into a managed string. The suppressions only
            // silence design-analysis warnings.
            [global::System.Runtime.InteropServices.DispIdAttribute(0)]
            [return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes")]
            get;
            // The setter's value travels in one direction only, converted from a managed string to
            // a BSTR for the call.
            [global::System.Runtime.InteropServices.DispIdAttribute(0)]
            [param: global::System.Runtime.InteropServices.InAttribute()]
            [param: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes")]
            [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1019:DefineAccessorsForAttributeArguments")]
            set;
        }
    }
	
	/// <summary>
    /// Holds virtual method info from the ADO library.
    /// </summary>
    [global::System.Runtime.InteropServices.ComImportAttribute()]
    [global::System.Runtime.InteropServices.GuidAttribute("00000500-0000-0010-8000-00AA006D2EA4")]
    [global::System.Runtime.InteropServices.TypeIdentifierAttribute()]
    [global::System.Runtime.InteropServices.DefaultMemberAttribute("Description")]
    public interface Error {
        
        /// <summary>
        /// The description also uses default-member ID 0, so it is what a late-bound caller sees as
        /// the error's value.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(0)]
        string Description {
            // No setter is declared, so managed code can only read the description through this
            // interface.
            [global::System.Runtime.InteropServices.DispIdAttribute(0)]
            [return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes")]
            get;
        }
    }
	
	/// <summary>
    /// Holds virtual method info from the ADO library.
    /// </summary>
    [global::System.Runtime.InteropServices.ComImportAttribute()]
    [global::System.Runtime.InteropServices.GuidAttribute("00000550-0000-0010-8000-00AA006D2EA4")]
    [global::System.Runtime.InteropServices.TypeIdentifierAttribute()]
    [global::System.Runtime.InteropServices.DefaultMemberAttribute("ConnectionString")]
    public interface _Connection : ADODB.Connection15 {
        
        /// <summary>
        /// Redeclared with new because COM interop interfaces do not take slot layout from their
        /// base interfaces. Calls through a _Connection reference bind to this declaration, not to
        /// the one on Connection15.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(0)]
        new string ConnectionString {
            [global::System.Runtime.InteropServices.DispIdAttribute(0)]
            [return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes")]
            get;
            [global::System.Runtime.InteropServices.DispIdAttribute(0)]
            [param: global::System.Runtime.InteropServices.InAttribute()]
            [param: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes")]
            [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1019:DefineAccessorsForAttributeArguments")]
            set;
        }
        
        /// <summary>
        /// Dispatch ID 17 selects the provider name. Like the connection string, it is read and
        /// written as a BSTR.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(17)]
        string Provider {
            [global::System.Runtime.InteropServices.DispIdAttribute(17)]
            [return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes")]
            get;
            [global::System.Runtime.InteropServices.DispIdAttribute(17)]
            [param: global::System.Runtime.InteropServices.InAttribute()]
            [param: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes")]
            [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1019:DefineAccessorsForAttributeArguments")]
            set;
        }
    }
}
