using PririNor.Web.Helpers;
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Mvc;

namespace PririNor.Web.Areas.Reports.Helpers
{
	/// <summary>
	/// Replacement for the default DateTimeModelBinder that parses dates using the session's localization culture.
	/// </summary>
	[Obfuscation(Exclude = true)]
	public class DateTimeModelBinder : IModelBinder
	{
		/// <summary>
		/// Binds the specified control context.
		/// </summary>
		/// <param name="controllerContext">The control context.</param>
		/// <param name="bindingContext">The binding context.</param>
		/// <returns>The date time object.</returns>
		public object BindModel(ControllerContext controllerContext, ModelBindingContext bindingContext)
		{
			// Get the value from the ValueProvider Collection.
			ValueProviderResult valueResult = bindingContext.ValueProvider.GetValue(bindingContext.ModelName);
			ModelState modelState = new ModelState { Value = valueResult };
			dynamic actualValue = null;

			try
			{
				// The culture comes from the session, so a date like 03/04 binds as March or April
				// depending on the user's language; an unknown culture name throws here and is not
				// caught below.
				var culture = new CultureInfo(SessionWrapper.LocalizationCulture);

				if (valueResult != null && !String.IsNullOrEmpty(valueResult.AttemptedValue))
				{
					actualValue = DateTime.Parse(valueResult.AttemptedValue, culture);
				}
			}
			catch (FormatException e)
			{
				// Only format errors become model errors; the value stays null and the attempted
				// text is kept in model state for redisplay.
				modelState.Errors.Add(e);
			}

			// Adding under the model name assumes no entry exists yet for it, as
			// ModelStateDictionary.Add rejects a duplicate key.
			bindingContext.ModelState.Add(bindingContext.ModelName, modelState);
			return actualValue;
		}
	}
}
