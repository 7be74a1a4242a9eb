/*
 * Holds a whole report, with its sheets, function cells, options and culture LCID, and converts it
 * to and from an XML string with DataContractSerializer. Both directions build the serializer with
 * the same settings, so text from Serialize can be passed back to Deserialize.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using GartaDex;

namespace PririNor.Models
{
    [DataContract(Namespace = NimbusConstants.XmlNameSpace, Name = "ReportModel")]
    [KnownType(typeof(ReplicatorModel))]
    [Obfuscation(Exclude = true)]
	internal class ReportModel : IExtensibleDataObject
	{
        /// <summary>
        /// Each private field is the serialized member. The public getter creates the list on
        /// demand, since a field missing from the XML stays null after reading.
        /// </summary>
        [DataMember] private List<SheetModel> mySheets;
        public List<SheetModel> Sheets { get { return mySheets ?? (mySheets = new List<SheetModel>()); } }
 
        [DataMember] private List<FunctionModel> myFunctions;
	    public List<FunctionModel> Functions { get { return myFunctions ?? (myFunctions = new List<FunctionModel>()); } }

        [DataMember] private List<ReportOptionModel> myReportOptions;
        public List<ReportOptionModel> ReportOptions { get { return myReportOptions ?? (myReportOptions = new List<ReportOptionModel>()); } }

        [DataMember] public int ReportCultureLcid { get; set; }

	    public static ReportModel Deserialize(string report)
		{
	        // An empty string is rejected with ArgumentNullException, the same as null.
	        if (String.IsNullOrEmpty(report)) throw new ArgumentNullException("report");

			// The arguments mean no extra known types and no object-count limit. Extension data is
			// kept, and object references are preserved, so an instance shared by several places
			// is written once and comes back shared.
			var serializer = new DataContractSerializer(typeof(ReportModel), new Type[0], int.MaxValue, false, true, null);
			using (var memoryStream = new MemoryStream())
			{
				var writer = new StreamWriter(memoryStream, Encoding.UTF8);
				writer.Write(report);
				writer.Flush();
				// Rewinds so ReadObject parses from the start of the UTF-8 bytes just written.
				memoryStream.Position = 0;
				return (ReportModel)serializer.ReadObject(memoryStream);
			}
		}
		public string Serialize()
        {
            var serializer = new DataContractSerializer(typeof(ReportModel), new Type[0], int.MaxValue, false, true, null);

            using (var memoryStream = new MemoryStream())
            {
                serializer.WriteObject(memoryStream, this);
                memoryStream.Position = 0;

                return new StreamReader(memoryStream).ReadToEnd();
            }
        }
		#region IExtensibleDataObject Members

		public ExtensionDataObject ExtensionData { get; set; }

		#endregion

		#region Equality members

		public override bool Equals(object obj)
		{
			if (obj == null || GetType() != obj.GetType()) return false;

			var other = (ReportModel)obj;

            // Lists are compared item by item in order. ReportCultureLcid is not part of equality.
            if (!Sheets.SequenceEqual(other.Sheets)) return false;
            if (!Functions.SequenceEqual(other.Functions)) return false;
            if (!ReportOptions.SequenceEqual(other.ReportOptions)) return false;

            return true;
		}

		public override int GetHashCode()
		{
			int hashCode = 0;
            Sheets.ForEach(r => hashCode ^= r.GetHashCode());
            Functions.ForEach(r => hashCode ^= r.GetHashCode());
            ReportOptions.ForEach(r => hashCode ^= r.GetHashCode());

			return hashCode;
		}

		#endregion
	}
}
