using System;
using System.Collections.Generic;
using Telrirex.Services.Shared.Models;
using Telrirex.Services.Shared.Models.Budgeting;
using GartaDex;

namespace PririNor.Web.Areas.Budgets.Models
{
    /// <summary>View model for budget dimensions</summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public class DimensionViewModel
    {
        private List<DimensionValueViewModel> myValues;

        /// <summary>Gets or sets the identifier.</summary>
        /// <value>The identifier.</value>
        public long Id { get; set; }

        /// <summary>Gets or sets the code.</summary>
        /// <value>The code.</value>
        public string Code { get; set; }

        /// <summary>Gets or sets the name.</summary>
        /// <value>The name.</value>
        public string Name { get; set; }

        /// <summary>Gets the values.</summary>
        /// <value>The values.</value>
        public List<DimensionValueViewModel> Values
        {
            get
            {
                // The list is created on first access, so Values is never null, also after the
                // parameterless constructor or model binding.
                if (myValues == null)
                {
                    myValues = new List<DimensionValueViewModel>();
                }

                return myValues;
            }
        }

        /// <summary>Gets or sets a value indicating whether this instance is main account.</summary>
        /// <value>
        ///   <c>true</c> if this instance is main account; otherwise, <c>false</c>.
        /// </value>
        public bool IsMainAccount { get; set; }

        /// <summary>Initializes a new instance of the <see cref="DimensionViewModel"/> class.</summary>
        public DimensionViewModel()
        {
        }

        /// <summary>Initializes a new instance of the <see cref="DimensionViewModel"/> class.</summary>
        /// <param name="dimensionModel">The dimension model.</param>
        /// <exception cref="System.ArgumentNullException">dimensionModel</exception>
        /// <exception cref="System.ArgumentException">if dimensionModel is not a <see cref="DimensionModel"/></exception>
        public DimensionViewModel(dynamic dimensionModel)
        {
            if (dimensionModel == null)
            {
                throw new ArgumentNullException(nameof(dimensionModel));
            }

            // The argument is dynamic, but the cast limits it to a DimensionModel. Other types
            // fall through to the ArgumentException below.
            var model = dimensionModel as DimensionModel;

            if (model == null)
            {
                throw new ArgumentException($"Expected a {typeof(DimensionModel)}, received a {dimensionModel.GetType()} instead.");
            }

            Id = model.Id;
            Code = model.Code;
            Name = model.Name;
            IsMainAccount = model.IsMainAccount;

            // Values are copied one by one into view models in source order, so ToModel rebuilds
            // them in the same order.
            foreach (var dimensionValueModel in model.Values)
            {
                Values.Add(new DimensionValueViewModel(dimensionValueModel));
            }
        }

        /// <summary>Converts this instance to the model</summary>
        /// <returns>The Model</returns>
        internal DimensionModel ToModel()
        {
            // Values are not passed to the constructor. They are added afterwards to the model's
            // own Values collection, so each value view model is converted separately.
            DimensionModel model = new DimensionModel(Id, Code, Name, IsMainAccount);

            Values.ForEach(c =>
            {
                model.Values.Add(c.ToModel());
            });

            return model;
        }
    }
}
