/*
 * Converts a budgeting dimension value and its nested children between the service-layer
 * DimensionValueModel and a web view model, in both directions. The constructor copies the fields
 * and wraps each child recursively, and ToModel rebuilds the tree the same way in reverse.
 * Children is created on first read, so it is never null.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Telrirex.Services.Shared.Models.Budgeting;

namespace PririNor.Web.Areas.Budgets.Models
{
    [Obfuscation(Exclude = true)]
    public class DimensionValueViewModel
    {
        private List<DimensionValueViewModel> myChildren;

        public DimensionValueViewModel()
        {
        }

        /// <summary>
        /// Takes object rather than the typed model; null throws ArgumentNullException, and any
        /// other type throws ArgumentException naming both types.
        /// </summary>
        public DimensionValueViewModel(object dimensionValueModel)
        {
            if (dimensionValueModel == null)
            {
                throw new ArgumentNullException("dimensionValueModel");
            }
            var model = dimensionValueModel as DimensionValueModel;
            if (model == null)
            {
                throw new ArgumentException(string.Format("Expected a {0}, received a {1} instead.", typeof(DimensionValueModel), dimensionValueModel.GetType()));
            }
            Id = model.Id;
            Code = model.Code;
            Value = model.Value;
            Totaling = model.Totaling;

            // Each child goes through this same constructor, so the whole subtree is copied, not
            // just the top level.
            foreach (var child in model.Children)
            {
                Children.Add(new DimensionValueViewModel(child));
            }
        }

        public long Id { get; set; }

        public string Code { get; set; }

        public string Value { get; set; }

        public string Totaling { get; set; }

        /// <summary>
        /// There is no setter, so callers fill the list in place; an instance built with the
        /// parameterless constructor still returns an empty list.
        /// </summary>
        public List<DimensionValueViewModel> Children
        {
            get
            {
                if (myChildren == null)
                {
                    myChildren = new List<DimensionValueViewModel>();
                }
                return myChildren;
            }
        }

        internal DimensionValueModel ToModel()
        {
            // A null Totaling is passed on as an empty string, while Code and Value are passed
            // unchanged, nulls included.
            var model = new DimensionValueModel(id: Id, code: Code, value: Value, totaling: Totaling ?? string.Empty);
            Children.ForEach(c => model.Children.Add(c.ToModel()));
            return model;
        }
    }
}
