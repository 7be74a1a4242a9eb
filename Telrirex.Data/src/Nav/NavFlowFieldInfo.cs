/*
 * Describes a flow field: a field of class FlowField that also requires a non-empty string Id and
 * carries a filter collection, created the first time FlowFilters is read, so that property never
 * returns null.
 */
using System;

namespace Telrirex.Data.Nav
{
	internal class NavFlowFieldInfo : NavFieldInfo
	{
		private NavStringFilterCollection myFlowFilters;

		#region Constructors
		public NavFlowFieldInfo(int number,
			string id,
			string name,
			NavFieldType type)
			: base(number,
				  name,
				  type,
				  NavFieldClass.FlowField)
		{
			if (string.IsNullOrEmpty(id))
			{
				throw new ArgumentNullException("id");
			}

			Id = id;
		}
		#endregion

		#region Properties
		public string Id { get; private set; }
		
		public NavStringFilterCollection FlowFilters
		{
			get 
			{
				if (myFlowFilters == null)
				{
					myFlowFilters = new NavStringFilterCollection();
				}
				return myFlowFilters; 
			}
		}
		#endregion
	}
}
