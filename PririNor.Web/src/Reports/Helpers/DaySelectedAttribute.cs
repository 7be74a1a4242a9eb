using PririNor.Web.Areas.Reports.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using System.Web;

namespace PririNor.Web.Areas.Reports.Helpers
{
	/// <summary>
	/// Ensures that one or more of the recurrence days on a weekly recurrence is selected.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	[Obfuscation(Exclude = true)]
	public class DaySelectedAttribute : ValidationAttribute
	{    
		/// <summary>
		/// Validates that at least one day is selected
		/// </summary>
		/// <param name="value">The collection of recurrance days</param>
		/// <param name="validationContext">Validation context</param>
		/// <returns>The validation result</returns>
		protected override ValidationResult IsValid(object value, ValidationContext validationContext)
		{
			ValidationResult success = ValidationResult.Success;
			
			try
			{
				if (value != null)
				{
					// A null list and a list with no day selected both fail with the same message;
					// an empty list also fails, since All is true on no elements.
					if (((List<RecurrenceDayViewModel>)value).All(d => !d.Selected))
					{
						success = new ValidationResult(ErrorMessageString);
					}
				}
				else 
				{
					success = new ValidationResult(ErrorMessageString);
				}
			}
			catch
			{
				// Any failure here, such as the value not being a List of RecurrenceDayViewModel,
				// surfaces as an InvalidOperationException carrying the property name.
				throw new InvalidOperationException(validationContext.MemberName);
			}

			return success;
		}
	}
}
