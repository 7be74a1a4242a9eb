using PririNor.Web.Areas.Reports.Models;
using Telrirex.Services.Shared.Models;
using System;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using System.Web;
using System.Web.Mvc;

namespace PririNor.Web.Areas.Reports.Helpers
{
	/// <summary>
	/// Attempt to discover the correct recurrence type from the view model.
	/// </summary>
	[Obfuscation(Exclude = true)]
	public class RecurrenceModelBinder : DefaultModelBinder
	{
		/// <summary>
		/// The recurrence type prefix.
		/// </summary>
		private const string RecurrenceTypeId = "ScheduledTask.RecurrenceTypeId";

		/// <summary>
		/// Attempt to discover the correct recurrence type from the view model.
		/// </summary>
		/// <param name="controllerContext">The controller context.</param>
		/// <param name="bindingContext">The binding context.</param>
		/// <returns>The model bound using the correct View Model.</returns>
		public override object BindModel(ControllerContext controllerContext, ModelBindingContext bindingContext)
		{
			// The repeat type is read by its full prefixed form key, so this binder only works
			// where the form posts a field with exactly this name.
			ValueProviderResult valueResult = bindingContext.ValueProvider.GetValue(RecurrenceModelBinder.RecurrenceTypeId);

			if (valueResult == null)
			{
				// With no repeat type posted there is nothing to choose a model from, so binding
				// yields null rather than a base model.
				return null;
			}

			object value = valueResult.ConvertTo(typeof(int));

			Type recurrenceViewModel = typeof(RecurrenceBaseViewModel);

			// The converted int is cast straight to the enum; a value outside the listed cases
			// reaches the default branch and throws with the field name.
			switch ((RecurrenceType)value)
			{
				case RecurrenceType.Daily:
					recurrenceViewModel = typeof(RecurrenceBaseViewModel);
					break;
				case RecurrenceType.Minutely:
					recurrenceViewModel = typeof(MinutelyRecurrenceViewModel);
					break;
				case RecurrenceType.Hourly:
					recurrenceViewModel = typeof(HourlyRecurrenceViewModel);
					break;
				case RecurrenceType.Weekly:
					recurrenceViewModel = typeof(WeeklyRecurrenceViewModel);
					break;
				case RecurrenceType.Monthly:
					recurrenceViewModel = typeof(MonthlyRecurrenceViewModel);
					break;
				default:
					throw new InvalidOperationException(RecurrenceTypeId);
			}

			// Swapping the metadata makes the default binder create and validate the chosen
			// derived view model, so attributes on that type, such as the weekly day check, take
			// effect.
			bindingContext.ModelMetadata = ModelMetadataProviders.Current.GetMetadataForType(null, recurrenceViewModel);

			return base.BindModel(controllerContext, bindingContext);
		}
	}
}
