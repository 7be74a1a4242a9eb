/*
 * Holds one breadcrumb entry for the reports app: a display name, an optional id, and a link built
 * from that id when the item is created.
 */
using System;
using System.Reflection;

namespace PririNor.Web.Areas.Reports.Models
{
    [Obfuscation(Exclude = true)]
    public class BreadcrumbItemViewModel
    {
        #region Constructors and Destructors

        public BreadcrumbItemViewModel() { }

        public BreadcrumbItemViewModel(string name, Guid? id)
        {
            Name = name;
            Id = id;
            // Href is fixed here: with an id it is "/ReportsApp/" plus the Guid's text; without
            // one it is the app root.
            if (Id.HasValue)
            {
                Href = "/ReportsApp/" + Id.Value;
            }
            else
            {
                Href = "/ReportsApp/";
            }
        }

        #endregion

        #region Public Properties

        public string Name { get; }

        public Guid? Id { get; }

        public string Href { get; private set; }

        #endregion
    }
}
